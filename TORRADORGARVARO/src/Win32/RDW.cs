/*
 * Defines the flag bits for RedrawWindow, each a separate power of two, so callers OR them
 * together and pass the result to WND.RedrawWindow, for example INVALIDATE | UPDATENOW = 0x0101.
 */
namespace TORRADOR.GARVARO.Win32 {
	/// <summary>
	/// Summary description for RDW.
	/// </summary>
	public class RDW
	{
		#region Constants
		public const int INVALIDATE     = 0x0001;
		public const int INTERNALPAINT  = 0x0002;
		public const int ERASE          = 0x0004;
		public const int VALIDATE       = 0x0008;
		public const int NOINTERNALPAINT= 0x0010;
		public const int NOERASE        = 0x0020;
		public const int NOCHILDREN     = 0x0040;
		public const int ALLCHILDREN    = 0x0080;
		public const int UPDATENOW      = 0x0100;
		public const int ERASENOW       = 0x0200;
		public const int FRAME          = 0x0400;
		public const int NOFRAME        = 0x0800;
		#endregion
	}
}
