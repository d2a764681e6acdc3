/*
 * Defines window style bits for the GWL.STYLE slot, for use with GWL.AddStyle and RemoveStyle.
 */
namespace TORRADOR.GARVARO.Win32 {
	/// <summary>
	/// Summary description for WS.
	/// </summary>
	public class WS
	{
		#region Constants

		public const int OVERLAPPED = 0x00000000;
		public const int CHILD = 0x40000000;
		public const int MINIMIZE = 0x20000000;
		public const int VISIBLE = 0x10000000;
		public const int DISABLED = 0x08000000;
		public const int CLIPSIBLINGS = 0x04000000;
		public const int CLIPCHILDREN = 0x02000000;
		public const int MAXIMIZE = 0x01000000;
		/// <summary>
		/// CAPTION is BORDER | DLGFRAME, so style &amp; CAPTION is nonzero when only BORDER is set;
		/// compare the result with CAPTION to require both bits.
		/// </summary>
		public const int CAPTION = 0x00C00000;
		public const int BORDER = 0x00800000;
		public const int DLGFRAME = 0x00400000;
		public const int VSCROLL = 0x00200000;
		public const int HSCROLL = 0x00100000;
		public const int SYSMENU = 0x00080000;
		public const int THICKFRAME = 0x00040000;
		public const int GROUP = 0x00020000;
		public const int TABSTOP = 0x00010000;

		/// <summary>
		/// MINIMIZEBOX and MAXIMIZEBOX share bits with GROUP and TABSTOP, and TILED, ICONIC and
		/// SIZEBOX equal OVERLAPPED, MINIMIZE and THICKFRAME.
		/// </summary>
		public const int MINIMIZEBOX = 0x00020000;
		public const int MAXIMIZEBOX = 0x00010000;
		public const int TILED = 0x00000000;
		public const int ICONIC = 0x20000000;
		public const int SIZEBOX = 0x00040000;
		#endregion
	}
}
