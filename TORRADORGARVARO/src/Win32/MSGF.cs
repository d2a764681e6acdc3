/*
 * Lists message-filter codes as integer constants with no behavior; since DIALOGBOX is 0, these
 * are whole values to compare rather than bits to combine.
 */
namespace TORRADOR.GARVARO.Win32 {
	/// <summary>
	/// Summary description for MSGF.
	/// </summary>
	public class MSGF
	{
		#region Constants

		public const int DIALOGBOX	= 0;
		public const int MESSAGEBOX	= 1;
		public const int MENU		= 2;
		public const int SCROLLBAR	= 5;
		public const int NEXTWINDOW	= 6;
		public const int MAX		= 8;
		public const int USER		= 4096;

		#endregion
	}
}
