/*
 * Exposes the user32 caret calls directly, with no state or wrappers: a caller creates a caret for
 * a window, shows, hides or moves it, and destroys it when done.
 */
using System;

using System.Windows.Forms;
using System.Runtime.InteropServices;
namespace TORRADOR.GARVARO.Win32 {
	/// <summary>
	/// Summary description for Caret.
	/// </summary>
	public class Caret
	{
		[DllImport("user32.dll", EntryPoint="ShowCaret")]	
		public static extern bool ShowCaret(IntPtr hWnd);
		[DllImport("user32.dll", EntryPoint="HideCaret")]	
		public static extern bool HideCaret(IntPtr hWnd);
		[DllImport("user32.dll", EntryPoint="SetCaretPos")]	
		public static extern bool SetCaretPos(int X, int Y);
		[DllImport("user32.dll", EntryPoint="CreateCaret")]	
		public static extern bool CreateCaret(IntPtr hWnd, IntPtr hBitmap, int nWidth, int nHeight);   
		[DllImport("user32.dll", EntryPoint="DestroyCaret")]	
		public static extern bool DestroyCaret();
		
	}
}
