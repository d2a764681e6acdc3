/*
 * Defines extended window style bits and two helpers that set or clear them through a
 * read-modify-write of the GWL.EXSTYLE slot. The helpers return false only when an exception
 * escapes. Unlike GWL.AddStyleEx, they log nothing and do not return the old style.
 */
using System;

namespace TORRADOR.GARVARO.Win32 {
	/// <summary>
	/// Summary description for WSEX.
	/// </summary>
	public class WSEX
	{
		#region Constants
		public const int DLGMODALFRAME = 0x00000001;

		public const int NOPARENTNOTIFY = 0x00000004;
		public const int TOPMOST = 0x00000008;
		public const int ACCEPTFILES = 0x00000010;
		public const int TRANSPARENT = 0x00000020;
		public const int MDICHILD = 0x00000040;
		public const int TOOLWINDOW = 0x00000080;
		public const int WINDOWEDGE = 0x00000100;
		public const int CLIENTEDGE = 0x00000200;
		public const int CONTEXTHELP = 0x00000400;

		public const int RIGHT = 0x00001000;
		/// <summary>
		/// LEFT, LTRREADING and RIGHTSCROLLBAR are 0, the defaults: setting them changes nothing,
		/// and clearing them masks with ~0, which leaves the style as it was.
		/// </summary>
		public const int LEFT = 0x00000000;
		public const int RTLREADING = 0x00002000;
		public const int LTRREADING = 0x00000000;
		public const int LEFTSCROLLBAR = 0x00004000;
		public const int RIGHTSCROLLBAR = 0x00000000;

		public const int CONTROLPARENT = 0x00010000;
		public const int STATICEDGE = 0x00020000;
		public const int APPWINDOW = 0x00040000;
		public const int LAYERED = 0x00080000;
		#endregion

		public static bool SetWindowExStyle(IntPtr hWnd, int nStyle) {
			bool bRet = true;
			try {
				int nWindowStyle = GWL.GetWindowLong(hWnd, GWL.EXSTYLE);
				nWindowStyle |= nStyle;
				GWL.SetWindowLong(hWnd, GWL.EXSTYLE, nWindowStyle);
			}
			catch(Exception ) {
				bRet = false;
			}
			return bRet;
		}

		/// <summary>
		/// Example: style 0x300 with nStyle 0x100 is written back as 0x200.
		/// </summary>
		public static bool ClearWindowExStyle(IntPtr hWnd, int nStyle) {
			bool bRet = true;
			try {
				int nWindowStyle = GWL.GetWindowLong(hWnd, GWL.EXSTYLE);
				nWindowStyle &= ~nStyle;
				GWL.SetWindowLong(hWnd, GWL.EXSTYLE, nWindowStyle);
			}
			catch(Exception ) {
				bRet = false;
			}
			return bRet;
		}
	}
}
