/*
 * Runs a hidden, titled window that acts as a command channel: any code that can find the window
 * by its title posts it a WM_COMMAND whose wParam is CLOSE or REFRESH. WndProc turns those
 * messages into the OnClose or OnRefresh handlers. Handler failures are logged and swallowed. The
 * window must exist, via CreateWELSATROCommandWindow, before posted commands have a target.
 */
using System;
using System.Windows.Forms;
using TORRADOR.GARVARO.Win32;
using TORRADOR.GARVARO.Util;

namespace TORRADOR.GARVARO.GARVAROUtil
{
    /// <summary>
    /// Holds an interface GUID
    /// </summary>
    public class PDNU3
    {
        public static string GUID { get { return "{D4F7A302-A892-42ba-BAB9-112822B10376}"; } }
    }

    /// <summary>
    /// Summary description for GARVAROCommandWindow.
    /// </summary>
    public class WELSATROCommandWindow : CommandWindow
	{
        public static WELSATROCommandWindow CreateWELSATROCommandWindow()
        {
            WELSATROCommandWindow wnd = new WELSATROCommandWindow();
            // Show creates the native window so FindWindow can see it; the title is set next and
            // the window is then hidden, so it stays findable but never visible.
            wnd.Show();
            wnd.Text = _sWindowName;
            wnd.Visible = false;

            return wnd;
        }


        /// <summary>
        /// Can be called from any process; the command reaches whichever window carries the title
        /// "WELSATROCommand".
        /// </summary>
        public static void PostCloseCommand()
        {
            PostMessage(WM.COMMAND, CLOSE, 0);
        }

        public static void PostRefreshCommand()
        {
            PostMessage(WM.COMMAND, REFRESH, 0);
        }
		private WELSATROCommandWindow() {}

        private static void PostMessage(WM msg, uint wParam, int lParam)
        {
            // The lookup matches on title alone (no class name); when no window has that title the
            // message is dropped without error.
            IntPtr wnd = WND.FindWindow(null, _sWindowName);

            if (wnd != IntPtr.Zero)
            {
                // PostMessage only queues the command, so the caller does not wait for the
                // handlers to run.
                MSGQ.PostMessage(wnd, (uint)msg, wParam, lParam);
            }
        }

		/// <summary>
		/// Any exception from a handler is logged here, so a failing subscriber cannot break
		/// message processing.
		/// </summary>
		private void FireEvent(EventHandler eh)
        {
            try
            {
                if (eh != null)
                {
                    eh(this, new EventArgs());
                }
            }
            catch (Exception e)
            {
                GARVAROLogger.Error(e);
            }
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            try
            {
                if (m.Msg == (int)WM.COMMAND)
                {
					// Only wParam 1 (CLOSE) or 2 (REFRESH) raises an event; other WM_COMMAND
					// values are ignored.
					if ((int)m.WParam == CLOSE)
					{
						FireEvent(OnClose);
					}
					else if ((int)m.WParam == REFRESH)
					{
						FireEvent(OnRefresh);
					}
                }
            }
            catch (Exception e)
            {
                GARVAROLogger.Error(e);
            }
            
            // Every message, whether handled above or not, still reaches the base window
            // procedure.
            base.WndProc(ref m);
        }

        #region Data Members
        /// <summary>
        /// Constants
        /// </summary>
        public const uint CLOSE = 1;
        public const uint REFRESH = 2;

        public EventHandler OnClose;
        public EventHandler OnRefresh;
        /// <summary>
        /// Both window creation and the lookup in PostMessage use this one title.
        /// </summary>
        private const string _sWindowName = "WELSATROCommand";
		#endregion 
	}
}
