/*
 * Wraps user32 window calls and adds helpers for painting, window text, class names, rectangles
 * and console tracing of messages. The wrappers build text buffers or stack RECT structures and
 * pass pointers in unsafe code. TraceMessage logs a message on arrival and hands position messages
 * to PosChangeInfo; TraceMessageExit logs the result after handling.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text;
using System.Drawing;
using TORRADOR.GARVARO.Util;
using TORRADOR.GARVARO.Util.CommonDlgMethods;

namespace TORRADOR.GARVARO.Win32 {
	/// <summary>
	/// Summary description for WND.
	/// </summary>
	public class WND
	{
		#region P/Invoke methods

		[DllImport("user32.dll", EntryPoint="FindWindow")]
		public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
		[DllImport("user32.dll", EntryPoint="InvalidateRect")]
		public static extern bool InvalidateRect(IntPtr hWnd, IntPtr pRect, bool bErase);
		[DllImport("user32.dll", EntryPoint="GetMenu")]
		public static extern IntPtr GetMenu(IntPtr hWnd);
		[DllImport("user32.dll", EntryPoint="GetClassName")]
		public static extern int GetClassName(IntPtr hWnd,StringBuilder lpClassName, int nMaxCount);
		[DllImport("user32.dll", EntryPoint="SetParent")]
		public static extern IntPtr SetParent(IntPtr hwndChild,IntPtr hwndNewparent);
		[DllImport("user32.dll", EntryPoint="ShowWindow")]
		public static extern bool ShowWindow(IntPtr hwnd, int nCmdShow);
		[DllImport("user32.dll", EntryPoint="GetFocus")]
		public static extern IntPtr GetFocus();
		[DllImport("user32.dll", EntryPoint="SetFocus")]
		public static extern IntPtr SetFocus(IntPtr hWnd);
		[DllImport("user32.dll", EntryPoint="SetForegroundWindow")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);
		[DllImport("user32.dll", EntryPoint="ValidateRect")]
		public static extern bool ValidateRect(IntPtr hWnd, IntPtr pRect);
		[DllImport("user32.dll", EntryPoint="SetWindowRgn")]
		public static extern int SetWindowRgn(IntPtr hWnd, IntPtr hRgn, bool bRedraw);
		[DllImport("user32.dll", EntryPoint="GetWindowRect")]
        unsafe public static extern  bool GetWindowRect(IntPtr hWnd, RECT* pRect);
		[DllImport("user32.dll", EntryPoint="GetClientRect")]
        unsafe public static extern bool GetClientRect(IntPtr hWnd, RECT* pRect);
		[DllImport("user32.dll", EntryPoint="GetWindowTextA")]
		public static extern int GetWindowTextA(IntPtr hWnd, System.Text.StringBuilder lpString, int nMaxCount);
		[DllImport("user32.dll", EntryPoint="GetWindowTextLength")]
		public static extern int GetWindowTextLength(IntPtr hWnd);
		[DllImport("user32.dll", EntryPoint="RedrawWindow")]
		unsafe public static extern  int RedrawWindow(IntPtr hWnd, RECT *pRect, IntPtr hRgn, uint flags);
		[DllImport("user32.dll", EntryPoint="GetDesktopWindow")]
		public static extern IntPtr GetDesktopWindow();
		[DllImport("user32.dll", EntryPoint="DrawFocusRect")]
		unsafe public static extern bool DrawFocusRect(IntPtr hdc, RECT *pRect);
		[DllImport("user32.dll", EntryPoint="GetWindow")] 
		public static extern IntPtr GetWindow(IntPtr hwnd, int flags);
		[DllImport("user32.dll", EntryPoint="UpdateWindow")]
		public static extern bool UpdateWindow(IntPtr hwnd);
		[DllImport("user32.dll", EntryPoint="IsWindow")]
		public static extern bool IsWindow(IntPtr hwnd);
		

		#endregion
		/// <summary>
		/// wParam 0 turns off redrawing for the window and 1 turns it back on; SendMessage waits
		/// until the window has handled it.
		/// </summary>
		public static void SetRedraw(IntPtr hwnd, bool bRedraw) {
			MSGQ.SendMessage(hwnd, (uint)WM.SETREDRAW, (uint)(bRedraw ? 1 : 0), 0);
		}
		/// <summary>
		/// Sends the same 1 or 0 under the application-defined APP_SETREDRAW code, so the effect
		/// depends on how the receiving window handles that code.
		/// </summary>
		public static void SetRedrawAPP(IntPtr hwnd, bool bRedraw) {
			MSGQ.SendMessage(hwnd, (uint)WM.APP_SETREDRAW, (uint)(bRedraw ? 1 : 0), 0);
		}
		
		public static void TraceMessage(string s, System.Windows.Forms.Message m) {
			WM oMsg = (WM)m.Msg;
			// Casting the handle to int, like the other IntPtr-to-int casts here, throws
			// OverflowException when a 64-bit value does not fit in 32 bits.
			string sRet = s + ": " + ((int)m.HWnd).ToString("X") + " " + oMsg + '(' + m.Msg + ") ";
			switch(oMsg) {

				case WM.ENABLE:
					if((int)m.WParam != 0) sRet += "Enabled";
					else sRet += "Disabled";
					break;
				case WM.ACTIVATE:
					// Only the low word of wParam holds the state: 0x00010002 reads as 2,
					// ClickActive, and values above 2 add no state word before the handle.
					if(((int)m.WParam & 0xFFFF) == 0) sRet += "Inactive";
					else if(((int)m.WParam & 0xFFFF) == 1) sRet += "Active";
					else if(((int)m.WParam & 0xFFFF) == 2) sRet += "ClickActive";
					sRet += " hwnd(" + ((int)m.LParam).ToString("X") + ")";
					break;
				case WM.WINDOWPOSCHANGED:
				case WM.WINDOWPOSCHANGING:
					sRet += PosChangeInfo(m);
					break;
				case WM.CHANGEUISTATE:
				case WM.UPDATEUISTATE:
					sRet += "WParam(" + ((int)m.WParam).ToString() +")";
					break;
				case WM.DEVICECHANGE:
					sRet += "WParam(" + ((int)m.WParam).ToString() +")";
					break;
				case WM.COMMAND:
					string sMsg = "Code({0:d}) ID({1:d}) Handle({2:d})";
					// The high word is the notification code and the low word is the ID, so
					// 0x00030065 prints Code(3) ID(101); the shift is arithmetic, so a set top bit
					// gives a negative code.
					sRet += string.Format(sMsg, (int)m.WParam >> 16, (int)m.WParam & 0xFFFF, (int)m.LParam);
					break;

				default:
					sRet += "WParam(" + ((int)m.WParam).ToString() +")";
					sRet += "LParam(" + m.LParam.ToInt64().ToString() +")";
					break;
			}
			Console.WriteLine(sRet);
		}

		/// <summary>
		/// Called after a message is handled, it logs m.Result; for NCHITTEST the bare hit-test
		/// code is printed without the Ret() wrapper.
		/// </summary>
		public static void TraceMessageExit(string s, System.Windows.Forms.Message m) {
			WM oMsg = (WM)m.Msg;
			string sRet = s + ": " + ((int)m.HWnd).ToString("X") + " R:" + oMsg + '(' + m.Msg + ") ";
			switch(oMsg) {
				case WM.NCHITTEST:
					sRet += ((int)m.Result).ToString();
					break;
				default:
					sRet += " Ret(" + ((int)m.Result).ToString() +")";
					break;
			}
			Console.WriteLine(sRet);
		}

		public static string PosChangeInfo(System.Windows.Forms.Message m) {
			// lParam must point to a WINDOWPOS, which holds for the two position messages
			// TraceMessage routes here; the struct is copied into a managed value.
			object obj = System.Runtime.InteropServices.Marshal.PtrToStructure(m.LParam, typeof(SWP.WINDOWPOS));
			SWP.WINDOWPOS pos = (SWP.WINDOWPOS)obj;
			string sRet = "";
			// Each part is added only when its NO* flag is clear; with flags NOMOVE | NOZORDER the
			// text has Size, OwnerZ and an activation word but no Pos or Z.
			if((pos.flags & SWP.NOMOVE) == 0)
				sRet += "Pos(" + pos.x + "," + pos.y + ") ";
			if((pos.flags & SWP.NOSIZE) == 0)
				sRet += "Size(" + pos.cx + "," + pos.cy + ") ";
			if((pos.flags & SWP.NOZORDER) == 0)
				sRet += "Z(0x" + ((int)pos.HWNDINSERTAFTER).ToString("X") + ") ";
			if((pos.flags & SWP.NOOWNERZORDER) == 0)
				sRet += "OwnerZ(0x" + ((int)pos.HWNDINSERTAFTER).ToString("X") + ") ";
			if((pos.flags & SWP.FRAMECHANGED) == SWP.FRAMECHANGED)
				sRet += "FrameChange ";
			if((pos.flags & SWP.NOACTIVATE) == 0)
				sRet += "Activate ";
			else
				sRet += "NoActivate ";
			return sRet;
		}

 		/// <summary>
 		/// Formats an already-marshalled WINDOWPOS the same way as PosChangeInfo, minus the
 		/// activation word, and writes it to the console.
 		/// </summary>
 		public static void TraceWindowPos(string header, SWP.WINDOWPOS pos) {
			string sRet = header + ": ";
			if((pos.flags & SWP.NOMOVE) == 0)
				sRet += "Pos(" + pos.x + "," + pos.y + ") ";
			if((pos.flags & SWP.NOSIZE) == 0)
				sRet += "Size(" + pos.cx + "," + pos.cy + ") ";
			if((pos.flags & SWP.NOZORDER) == 0)
				sRet += "Z(0x" + ((int)pos.HWNDINSERTAFTER).ToString("X") + ") ";
			if((pos.flags & SWP.NOOWNERZORDER) == 0)
				sRet += "OwnerZ(0x" + ((int)pos.HWNDINSERTAFTER).ToString("X") + ") ";
			if((pos.flags & SWP.FRAMECHANGED) == SWP.FRAMECHANGED)
				sRet += "FrameChange ";
			Console.WriteLine(sRet);
		}

		public static void Invalidate(IntPtr hWnd) {
			// A zero rect pointer invalidates the whole client area, and true marks the background
			// for erasing.
			InvalidateRect(hWnd, IntPtr.Zero, true);
		}
		public static int GetChildID(IntPtr hChild) {
			// For a child window the menu-handle slot holds its control ID, so GetMenu returns the
			// ID as a handle value.
			IntPtr hid = GetMenu(hChild);
			return (int)hid;
		}
		public static string GetWindowText(IntPtr hWnd) {
			string sRet = "";
			try {
				int len = WND.GetWindowTextLength(hWnd);
				// One extra character leaves room for the terminating null, and the ANSI entry
				// point is used; a window with no text, or any exception, yields an empty string.
				StringBuilder sb = new StringBuilder(len + 1);
				int nChars = WND.GetWindowTextA(hWnd, sb, sb.Capacity);
				if(nChars > 0) {
					sRet = sb.ToString();
				}
			}
			catch(Exception e) {
				GARVAROLogger.Error(e);
				sRet = "";
			}
			return sRet;
		}
		public static string GetClassName(IntPtr hWnd) {
			string sRet = null;
			// Uses a fixed 256-character buffer; on failure this returns null, whereas
			// GetWindowText returns an empty string.
			StringBuilder name = new StringBuilder(256);
			int cbCopied = WND.GetClassName(hWnd, name, name.Capacity);
			if(cbCopied > 0) {
				sRet = name.ToString();
			}
			return sRet;
		}
		public static bool DrawFocusRect(Graphics g, Rectangle r) {
			bool bRet = false;
			// The device context is borrowed from the Graphics and must be released before the
			// Graphics is used again; focus rectangles are drawn with XOR, so drawing the same one
			// twice removes it.
			IntPtr hdc = g.GetHdc();
			bRet = DrawFocusRect(hdc, r);
			g.ReleaseHdc(hdc);
			return bRet;
		}
		unsafe public static bool DrawFocusRect(IntPtr hdc, Rectangle r) {
			bool bRet = false;
			RECT rect = new RECT(r);
			bRet = DrawFocusRect(hdc, &rect);
			return bRet;
		}
		unsafe public static int RedrawWindow(IntPtr hWnd, uint flags) {
			// A null RECT pointer and no region apply the flags to the whole window; pass RDW
			// values ORed together.
			return WND.RedrawWindow(hWnd, (RECT*)0, IntPtr.Zero, flags);
		}
		/// <summary>
		/// Client coordinates start at 0,0, so the size is the useful part; GetWindowRect instead
		/// gives the whole window, frame included, in screen coordinates.
		/// </summary>
		unsafe public static Rectangle GetClientRect(IntPtr hWnd) {
			RECT rd;
			WND.GetClientRect(hWnd, &rd);
			return rd.Rectangle;
		}
		unsafe public static Rectangle GetWindowRect(IntPtr hWnd) {
			RECT rd;
			WND.GetWindowRect(hWnd, &rd);
			return rd.Rectangle;
		}
	}
}
