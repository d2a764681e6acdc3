using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace TORRADOR.GARVARO.Util.CommonDlgMethods
{
	#region Win32 Structures
	/// <summary>
	/// Explicit offsets assume 4-byte pointers; on a 64-bit process the IntPtr at offset 0 is 8
	/// bytes wide and overlaps idFrom.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	public struct NMHDR
	{
		[FieldOffset(0)]
		public IntPtr hWndFrom;
		[FieldOffset(4)]
		public ushort idFrom;
		[FieldOffset(8)]
		public ushort code;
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
	/// Offsets 12 and 16 follow the 12-byte NMHDR above, so they too hold only for a 4-byte pointer
	/// size.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
		public struct OfNotify
	{
		[FieldOffset(0)]
		public NMHDR hdr;
		[FieldOffset(12)]
		public IntPtr ipOfn;
		[FieldOffset(16)]
		public IntPtr ipFile;
	}
	#endregion

	#region Win32 Delegates
	/// <summary>
	/// Hook callback signature for a common file dialog; the delegate must stay referenced while
	/// the dialog runs or it can be collected.
	/// </summary>
	public delegate IntPtr OfnHookProc(IntPtr hWnd, ushort msg, int wParam, int lParam);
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
