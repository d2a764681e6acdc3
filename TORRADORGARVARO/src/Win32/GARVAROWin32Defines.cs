/*
 * Gathers Win32 constants and structures that are passed to native APIs or read from window
 * messages: shell folder ids, a font description, activation and window-resize codes, min/max
 * tracking info, a calendar selection notification and scroll-bar settings. The numbers and field
 * orders follow the Windows SDK, so they must stay unchanged for the native side to read them
 * correctly.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TORRADOR.GARVARO.Util.CommonDlgMethods;

namespace TORRADOR.GARVARO.Win32
{
	/// <summary>
	/// The values skip 0x0c to 0x0f and 0x1c, so the enum is not contiguous and cannot be walked by
	/// counting from zero.
	/// </summary>
	public enum CSIDL
	{
		DESKTOP =                   0x0000,        // <desktop>
		INTERNET =                  0x0001,        // Internet Explorer (icon on desktop)
		PROGRAMS =                  0x0002,        // Start Menu\Programs
		CONTROLS =                  0x0003,        // My Computer\Control Panel
		PRINTERS =                  0x0004,        // My Computer\Printers
		PERSONAL =                  0x0005,        // My Documents
		FAVORITES =                 0x0006,        // <user name>\Favorites
		STARTUP =                   0x0007,        // Start Menu\Programs\Startup
		RECENT =                    0x0008,        // <user name>\Recent
		SENDTO =                    0x0009,        // <user name>\SendTo
		BITBUCKET =                 0x000a,        // <desktop>\Recycle Bin
		STARTMENU =                 0x000b,        // <user name>\Start Menu
		DESKTOPDIRECTORY =          0x0010,        // <user name>\Desktop
		DRIVES =                    0x0011,        // My Computer
		NETWORK =                   0x0012,        // Network Neighborhood (My Network Places)
		NETHOOD =                   0x0013,        // <user name>\nethood
		FONTS =                     0x0014,        // windows\fonts
		TEMPLATES =                 0x0015,
		COMMON_STARTMENU =          0x0016,        // All Users\Start Menu
		COMMON_PROGRAMS =           0x0017,        // All Users\Start Menu\Programs
		COMMON_STARTUP =            0x0018,        // All Users\Startup
		COMMON_DESKTOPDIRECTORY =   0x0019,        // All Users\Desktop
		APPDATA =                   0x001a,        // <user name>\Application Data
		PRINTHOOD =                 0x001b,        // <user name>\PrintHood
		ALTSTARTUP =                0x001d,        // non localized startup
		COMMON_ALTSTARTUP =         0x001e,        // non localized common startup
		COMMON_FAVORITES =          0x001f,
		INTERNET_CACHE =            0x0020,
		COOKIES =                   0x0021,
		HISTORY =                   0x0022,
	}

	#region LOGFONT
	/// <summary>
	/// C# structs lay out sequentially by default, so the fields keep the native LOGFONT order.
	/// lfFaceName is marshalled as a fixed buffer of LF_FACESIZE (32) characters, so a longer face
	/// name is cut off. Every numeric field is private, which leaves only the face name reachable
	/// from outside.
	/// </summary>
	public struct LOGFONT
	{
		private const int LF_FACESIZE = 32;
 
		private int		lfHeight;
		private int		lfWidth;
		private int		lfEscapement;
		private int		lfOrientation;
		private int		lfWeight;
		private byte	lfItalic;
		private byte	lfUnderline;
		private byte	lfStrikeOut;
		private byte	lfCharSet;
		private byte	lfOutPrecision;
		private byte	lfClipPrecision;
		private byte	lfQuality;
		private byte	lfPitchAndFamily;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=LF_FACESIZE)] public string lfFaceName;
	}
	#endregion

	#region LVSHOW
	public enum WA
	{
		INACTIVE	 = 0,
		ACTIVE  	 = 1,
		CLICKACTIVE	 = 2
	}

	/// <summary>
	/// REDRAW combines the two redraw bits: 0x0100 | 0x0200 = 0x0300.
	/// </summary>
	public enum WVR
	{
	
		ALIGNTOP     = 0x0010,
		ALIGNLEFT    = 0x0020,
		ALIGNBOTTOM  = 0x0040,
		ALIGNRIGHT   = 0x0080,
		HREDRAW      = 0x0100,
		VREDRAW      = 0x0200,
		REDRAW       = (HREDRAW | VREDRAW),
		VALIDRECTS   = 0x0400,
	}
	#endregion

	#region MINMAX
	/// <summary>
	/// The five POINTs must stay in this order. ptReserved is unused, but it holds the offsets of
	/// the fields after it.
	/// </summary>
	public struct MINMAXINFO
	{
		public POINT ptReserved;
		public POINT ptMaxSize;
		public POINT ptMaxPosition;
		public POINT ptMinTrackSize;
		public POINT ptMaxTrackSize;
	};
	#endregion

	#region NMSELCHANGE
	/// <summary>
	/// This type is separate from the NMHDR in the CommonDlgMethods namespace, and it is the one
	/// NMSELCHANGE embeds as its first field.
	/// </summary>
	public struct NMHDR 
	{
		public IntPtr hwndFrom;
		public int      idFrom;
		public int      code;
	}

	public struct NMSELCHANGE
	{
		public NMHDR	nmhdr;
		public GARVARO.Util.SystemTime	stSelStart;
		public GARVARO.Util.SystemTime	stSelEnd;
	}
	#endregion

	public enum ScrollBarDirection 
	{ 
		SB_HORZ = 0, 
		SB_VERT = 1, 
	}

	public enum ScrollInfoMask
	{
		SIF_RANGE =         0x0001,
		SIF_PAGE =          0x0002,
		SIF_POS =           0x0004,
		SIF_DISABLENOSCROLL =        0x0008,
		SIF_TRACKPOS =      0x0010,
		/// <summary>
		/// SIF_ALL is RANGE | PAGE | POS | TRACKPOS (0x01 + 0x02 + 0x04 + 0x10 = 0x17), so it
		/// leaves out SIF_DISABLENOSCROLL.
		/// </summary>
		SIF_ALL =           0x0017,
	}

	public enum ScrollWndFlags {
			SW_SCROLLCHILDREN = 	0x0001,
			SW_INVALIDATE = 		0x0002,
			SW_ERASE = 				0x0004,
			SW_SMOOTHSCROLL = 		0x0010	// scroll with smooth scroll bar
	}
}
