using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace TORRADOR.GARVARO.Util.CommonDlgMethods
{
	#region Win32 Structures
	/// <summary>
	/// Laid out in order with pointer-sized handle and id, so the offsets follow the process's
	/// pointer size, 32-bit or 64-bit.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct NMHDR
	{
		public IntPtr hWndFrom;
		public UIntPtr idFrom;
		public uint code;
	}

	public struct RECT
	{
		public int left;
		public int top;
		public int right;
		public int bottom;

		public RECT(System.Drawing.Rectangle r)
		{
			left = r.Left;
			top = r.Top;
			right = r.Right;
			bottom = r.Bottom;
		}

		public System.Drawing.Rectangle Rectangle
		{
			get { return System.Drawing.Rectangle.FromLTRB(left, top, right, bottom); }
		}
	}

	public struct POINT
	{
		public int X;
		public int Y;
	}

	/// <summary>
	/// The two pointers follow the NMHDR above, laid out in order as well.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
		public struct OfNotify
	{
		public NMHDR hdr;
		public IntPtr ipOfn;
		public IntPtr ipFile;
	}
	#endregion

	#region Win32 Delegates
	/// <summary>
	/// Hook callback signature for a common file dialog; the delegate must stay referenced while
	/// the dialog runs or it can be collected.
	/// </summary>
	public delegate IntPtr OfnHookProc(IntPtr hWnd, ushort msg, IntPtr wParam, IntPtr lParam);
	#endregion
}

namespace TORRADOR.GARVARO.Util
{
	#region Win32 Enumerations and Constants
	/// <summary>
	/// Flags for IShellLink.GetPath; values may be combined.
	/// </summary>
	[Flags]
		public enum SLGP_FLAGS
	{
		SLGP_SHORTPATH = 0x0001,
		SLGP_UNCPRIORITY = 0x0002,
		SLGP_RAWPATH = 0x0004,
	}
	#endregion

	#region StyleEnums
	public enum StyleState
	{
		On = 0,
		Off = 1,
		Indeterminate = 2
	}
	#endregion	
}
