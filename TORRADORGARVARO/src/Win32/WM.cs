/*
 * Win32 message numbers, SetWindowPos flag bits and the WINDOWPOS layout, with the user32 imports
 * that deliver messages.
 */
using System;
using System.Runtime.InteropServices;

namespace TORRADOR.GARVARO.Win32
{
	/// <summary>
	/// Window message numbers.
	/// </summary>
	public enum WM
	{
		ENABLE				= 0x000A,
		SETREDRAW			= 0x000B,
		WINDOWPOSCHANGING	= 0x0046,
		WINDOWPOSCHANGED	= 0x0047,
		NCHITTEST			= 0x0084,
		COMMAND				= 0x0111,
		CHANGEUISTATE		= 0x0127,
		UPDATEUISTATE		= 0x0128,
		ACTIVATE			= 0x0006,
		DEVICECHANGE		= 0x0219,
		/// <summary>
		/// From APP upward numbers are free for the application's own messages, so APP_SETREDRAW is
		/// 0x8001 and clashes with no system message.
		/// </summary>
		APP					= 0x8000,
		APP_SETREDRAW		= APP + 1,	// the application's own redraw switch
	}

	public class WMMessages
	{
		public const int WM_DESTROY = 0x0002;
	}

	public enum ShowWindowCommand
	{
		SW_HIDE = 0,
	}

	/// <summary>
	/// SetWindowPos flags, and the WINDOWPOS that position-change messages point to.
	/// </summary>
	public class SWP
	{
		public const int NOSIZE			= 0x0001;
		public const int NOMOVE			= 0x0002;
		public const int NOZORDER		= 0x0004;
		public const int NOACTIVATE		= 0x0010;
		public const int FRAMECHANGED	= 0x0020;
		public const int NOOWNERZORDER	= 0x0200;

		/// <summary>
		/// Sequential layout keeps the native field order, so a WINDOWPOSCHANGING or
		/// WINDOWPOSCHANGED lParam can be marshalled into it.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct WINDOWPOS
		{
			public IntPtr hwnd;
			public IntPtr HWNDINSERTAFTER;
			public int x;
			public int y;
			public int cx;
			public int cy;
			public int flags;
		}
	}

	/// <summary>
	/// The message queue.
	/// </summary>
	public class MSGQ
	{
		/// <summary>
		/// SendMessage returns only after the window has handled the message; PostMessage queues it
		/// and returns at once, true if queuing succeeded.
		/// </summary>
		[DllImport("user32.dll", EntryPoint="SendMessage")]
		public static extern int SendMessage(IntPtr hWnd, uint msg, uint wParam, int lParam);
		[DllImport("user32.dll", EntryPoint="PostMessage")]
		public static extern bool PostMessage(IntPtr hWnd, uint msg, uint wParam, int lParam);
	}
}
