/*
 * Defines modifier-key bit flags, with tests for the four main ones.
 */
namespace TORRADOR.GARVARO.Win32 {
	/// <summary>
	/// Summary description for MOD.
	/// </summary>
	public class MOD
	{
		#region Constants
		public const int _ALT 	= 0x0001;
		public const int _CONTROL	= 0x0002;
		public const int _SHIFT	= 0x0004;
		public const int _WIN	= 0x0008;
		public const int _LEFT = 0x8000;
		public const int _RIGHT = 0x4000;

		public const int _ON_KEYUP = 0x0800;
		public const int _IGNORE_ALL_MODIFIER = 0x0400;

		#endregion
		/// <summary>
		/// Each test masks one bit: nMods 0x0006 makes CTRL and SHIFT true and ALT false; the side,
		/// key-up and ignore bits have no test here.
		/// </summary>
		public static bool ALT(int nMods) { return (nMods & _ALT) > 0; }
		public static bool CTRL(int nMods) { return (nMods & _CONTROL) > 0; }
		public static bool SHIFT(int nMods) { return (nMods & _SHIFT) > 0; }
		public static bool WIN(int nMods) { return (nMods & _WIN) > 0; }
	}
}
