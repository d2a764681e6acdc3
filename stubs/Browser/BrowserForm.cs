// Part of the browser stand-in: its window, its toolbar row of bands, their site, and the
// routing of focus, keys and the context-menu entry to them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using ValraTo;

namespace BrowserStandIn
{
    /// <summary>
    /// The site a band is handed: it hears of focus changes and hands out the browser.
    /// </summary>
    public class BandSite : IInputObjectSite, _IServiceProvider
    {
        private static readonly Guid SID_SWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
        private readonly SHDocVw.WebBrowser m_browser;

        public BandSite(SHDocVw.WebBrowser browser)
        {
            m_browser = browser;
        }

        /// <summary>The band that last said it has the focus, until it says it lost it.</summary>
        public object FocusedBand { get; private set; }

        public int OnFocusChangeIS(object punkObj, int fSetFocus)
        {
            if (fSetFocus != 0)
                FocusedBand = punkObj;
            else if (FocusedBand == punkObj)
                FocusedBand = null;
            return 0;
        }

        public void QueryService(ref Guid guidService, ref Guid riid, out object ppvObject)
        {
            if (guidService != SID_SWebBrowserApp)
                throw new COMException("No such service", unchecked((int)0x80004002));
            ppvObject = m_browser;
        }
    }

    public class BrowserForm : Form
    {
        public const string ToolbarKey = @"SOFTWARE\Microsoft\Internet Explorer\Toolbar";
        private const uint WM_KEYDOWN = 0x100;

        public readonly FlowLayoutPanel Toolbar = new FlowLayoutPanel();
        public readonly TextBox PageView = new TextBox();
        public readonly PageDocument Document;
        public readonly SHDocVw.WebBrowserClass Browser = new SHDocVw.WebBrowserClass();
        public readonly BandSite Site;
        public readonly List<object> Bands = new List<object>();
        public readonly List<DESKBANDINFO> BandInfos = new List<DESKBANDINFO>();
        private readonly bool m_b64Bit;

        public BrowserForm(string pagePath, string url, bool b64Bit)
        {
            m_b64Bit = b64Bit;
            Size = new Size(800, 600);
            Toolbar.Dock = DockStyle.Top;
            Toolbar.Height = 28;
            PageView.Multiline = true;
            PageView.ReadOnly = true;
            PageView.HideSelection = false;
            PageView.ScrollBars = ScrollBars.Vertical;
            PageView.Dock = DockStyle.Fill;
            Controls.Add(PageView);
            Controls.Add(Toolbar);

            Document = new PageDocument(pagePath, url, PageView, true);
            Text = Document.title + " - Browser stand-in";
            Browser.Document = Document;
            Browser.LocationURL = url;
            Browser.Name = "Windows Internet Explorer";
            Site = new BandSite(Browser);
            PageView.ContextMenu = new ContextMenu(new MenuItem[] { new MenuItem("Create a Note", OnNoteMenuItem) });
            LoadBands();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // The page opens with nothing selected.
            PageView.Select(0, 0);
        }

        /// <summary>
        /// Creates each toolbar band registered for the browser that a band assembly beside this
        /// program holds, hands it the site, and places its window in the toolbar row.
        /// </summary>
        private void LoadBands()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ToolbarKey))
            {
                if (key == null)
                    return;
                foreach (string name in key.GetValueNames())
                {
                    Guid clsid;
                    Type type;
                    if (!Guid.TryParse(name, out clsid) || (type = FindBandType(clsid)) == null)
                        continue;
                    object band = Activator.CreateInstance(type);
                    ((IObjectWithSite)band).SetSite(Site);
                    DESKBANDINFO dbi = new DESKBANDINFO();
                    dbi.dwMask = DBIM.MINSIZE | DBIM.MAXSIZE | DBIM.INTEGRAL | DBIM.ACTUAL | DBIM.TITLE;
                    ((IDeskBand)band).GetBandInfo(0, 0, ref dbi);
                    IntPtr hwnd;
                    ((IDeskBand)band).GetWindow(out hwnd);
                    Control window = Control.FromHandle(hwnd);
                    if (!string.IsNullOrEmpty(dbi.wszTitle))
                        Toolbar.Controls.Add(new Label { Text = dbi.wszTitle, AutoSize = true });
                    window.Size = new Size(Math.Max(dbi.ptActual.X, dbi.ptMinSize.X), Math.Max(dbi.ptActual.Y, dbi.ptMinSize.Y));
                    Toolbar.Controls.Add(window);
                    ((IDeskBand)band).ShowDW(true);
                    Bands.Add(band);
                    BandInfos.Add(dbi);
                }
            }
        }

        private static Type FindBandType(Guid clsid)
        {
            string folder = Path.GetDirectoryName(typeof(BrowserForm).Assembly.Location);
            foreach (string file in Directory.GetFiles(folder, "*.dll"))
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(file).GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (Type t in types)
                {
                    if (t != null && t.IsClass && !t.IsAbstract && t.GUID == clsid && typeof(IDeskBand).IsAssignableFrom(t))
                        return t;
                }
            }
            return null;
        }

        /// <summary>
        /// While a band has the focus, Tab and F6 go to it first; what it does not take moves
        /// the focus back to the page. From the page, F6 moves the focus into the first band.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            Keys key = keyData & Keys.KeyCode;
            if ((key == Keys.Tab || key == Keys.F6) && Bands.Count > 0)
            {
                MSG keyMsg = new MSG();
                keyMsg.hwnd = msg.HWnd;
                keyMsg.message = WM_KEYDOWN;
                keyMsg.wParam = (uint)key;
                foreach (object band in Bands)
                {
                    if (((IInputObject)band).HasFocusIO() == 0)
                    {
                        if (((IInputObject)band).TranslateAcceleratorIO(ref keyMsg) != 0)
                            PageView.Focus();
                        return true;
                    }
                }
                if (key == Keys.F6)
                {
                    ((IInputObject)Bands[0]).UIActivateIO(1, ref keyMsg);
                    return true;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// The band's context-menu entry: its script hands the page's window to the band, or in
        /// a 64-bit browser the page's document.
        /// </summary>
        public void OnNoteMenuItem(object sender, EventArgs e)
        {
            foreach (object band in Bands)
            {
                if (m_b64Bit)
                    Call(band, "Process64BitContextMenuInfo", Document);
                else
                    Call(band, "ProcessContextMenuInfo", new mshtml.HTMLWindow2Class(Document), null);
            }
        }

        private static void Call(object band, string method, params object[] args)
        {
            MethodInfo m = band.GetType().GetMethod(method);
            if (m != null)
                m.Invoke(band, args);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            foreach (object band in Bands)
            {
                ((IDeskBand)band).ShowDW(false);
                ((IDeskBand)band).CloseDW(0);
                ((IObjectWithSite)band).SetSite(null);
            }
            Bands.Clear();
            base.OnFormClosed(e);
        }
    }
}
