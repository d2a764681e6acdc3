/*
 * Holds the index values for the window-data slots read and written through GetWindowLong and
 * SetWindowLong, plus helpers that change a window's style or extended style. Each helper reads
 * the current value, sets or masks the given bits, and writes the result back, using two separate
 * calls. The Add and Remove helpers return the value read before the change, or 0 if the read
 * threw, and log any exception. ToolWindow discards exceptions and returns nothing.
 */
using System;
using System.Runtime.InteropServices;
using TORRADOR.GARVARO.Util;

namespace TORRADOR.GARVARO.Win32 {
	/// <summary>
	/// Summary description for GWL.
	/// </summary>
	public class GWL
	{
		#region Constants

		/// <summary>
		/// Negative indexes select system-defined window data rather than offsets into the window's
		/// extra bytes.
		/// </summary>
		public const int WNDPROC  		  = (-4);
		public const int HINSTANCE 		  = (-6);
		public const int HWNDPARENT       = (-8);
		public const int STYLE		  	  = (-16);
		public const int EXSTYLE	  	  = (-20);
		public const int USERDATA	  	  = (-21);
		public const int ID			  	  = (-12);

		#endregion
	

		#region P/Invoke methods

		[DllImport("user32.dll", EntryPoint="GetWindowLong")]
		public static extern int GetWindowLong(IntPtr hWnd, int nIndex);
		[DllImport("user32.dll", EntryPoint="SetWindowLong")]
		public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int newLong);
		#endregion

		#region Utilities
		public static void ToolWindow(IntPtr hwnd) {
			try {
				int exWindowStyle = GetWindowLong(hwnd, GWL.EXSTYLE);
				exWindowStyle |=  WSEX.TOOLWINDOW;
				SetWindowLong(hwnd,  GWL.EXSTYLE, exWindowStyle);
			}
			catch(Exception ) {
			}
		}
		/// <summary>
		/// Example: extended style 0x300 with nStyle 0x200 is written back as 0x100, and 0x300 is
		/// returned so a caller can restore it.
		/// </summary>
		public static int RemoveStyleEx(IntPtr hWnd, int nStyle) {
			int nRetVal = 0;
			try {
				nRetVal = GetWindowLong(hWnd, EXSTYLE);
				int nNewStyle = nRetVal & ~nStyle;
				SetWindowLong(hWnd, EXSTYLE, nNewStyle);
			}
			catch(Exception e) {
				GARVAROLogger.Error(e);
			}
			return nRetVal;
		}

		public static int AddStyleEx(IntPtr hWnd, int nStyle) {
			int nRetVal = 0;
			try {
				nRetVal = GetWindowLong(hWnd, EXSTYLE);
				int nNewStyle = nRetVal | nStyle;
				SetWindowLong(hWnd, EXSTYLE, nNewStyle);
			}
			catch(Exception e) {
				GARVAROLogger.Error(e);
			}
			return nRetVal;
		}
		public static int RemoveStyle(IntPtr hWnd, int nStyle) {
			int nRetVal = 0;
			try {
				nRetVal = GetWindowLong(hWnd, STYLE);
				int nNewStyle = nRetVal & ~nStyle;
				SetWindowLong(hWnd, STYLE, nNewStyle);
			}
			catch(Exception e) {
				GARVAROLogger.Error(e);
			}
			return nRetVal;
		}
		public static int AddStyle(IntPtr hWnd, int nStyle) {
			int nRetVal = 0;
			try {
				nRetVal = GetWindowLong(hWnd, STYLE);
				int nNewStyle = nRetVal | nStyle;
				SetWindowLong(hWnd, STYLE, nNewStyle);
			}
			catch(Exception e) {
				GARVAROLogger.Error(e);
			}
			return nRetVal;
		}



		#endregion

	}
}
