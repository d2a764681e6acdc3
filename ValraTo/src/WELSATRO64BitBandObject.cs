/*
 * A Windows Forms control that Internet Explorer hosts as a toolbar band through the COM
 * interfaces it implements, and that turns a page selection into a saved note. SetSite gets the
 * browser from the host site. The context-menu entry points copy the selection to the clipboard
 * and call TunnelFrames, which reads the clipboard's RTF and HTML, fetches the first image through
 * GetClipBoardFirstImage, fills the logo with SaveXML and writes the note to a new GUID-named
 * file. Fields carry these results between calls, so the launch of the notes program passes the
 * last note saved. Register and Unregister write and remove registry entries at COM registration.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Net.Configuration;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using ValraTo.Properties;
using SHDocVw;
using mshtml;

namespace ValraTo
{
    //The band objects menu in IE are automatically populated underneath the Tools -> Toolbars menu

    /// <summary>
    /// Summary description for BandObject.
    /// </summary>
    public class WELSATRO64BitBandObject : System.Windows.Forms.UserControl,
                           IObjectWithSite,      // Interface for (un) registration with Explorer
        IDeskBand,     // The actual interface
        IInputObject   // Focus and keys from the browser
    {


        #region member_vars
        /// <summary>
        /// The page document read from the browser on the button path of TunnelFrames; it is kept
        /// between calls but read again on each one.
        /// </summary>
        private HTMLDocument document;
        /// <summary>
        /// Created anew at the start of every TunnelFrames call, so no image from an earlier note
        /// carries over; it holds the image, the page address as CommandPath and the page title as
        /// ToolTip, which SaveXML writes out.
        /// </summary>
        private TORRADOR.GARVARO.Lite.GARVAROPictBox m_garvaroPictBox;
        /// <summary>
        /// Pairs the image with its format for SaveXML; it is replaced only when the image step in
        /// TunnelFrames gets that far.
        /// </summary>
        private TORRADOR.GARVARO.Lite.GARVAROImage currentImage;
        /// <summary>
        /// The selection that goes into the note: reset at each call, then the selection's HTML
        /// from the top document, and finally whatever RTF the clipboard holds.
        /// </summary>
        private string rtfText;
        /// <summary>
        /// The page URL stored by the context-menu entry points just before TunnelFrames(false),
        /// which uses it instead of asking the browser.
        /// </summary>
        private string path;
        /// <summary>
        /// Address of the first image in the clipboard HTML, set by GetClipBoardFirstImage; its
        /// ending picks the image format in TunnelFrames.
        /// </summary>
        private string selectedImagePath;
        /// <summary>
        /// Full path of the last note saved; it becomes the quoted argument when the notes program
        /// is started.
        /// </summary>
        private string guidFileName;
        /// <summary>
        /// The same browser object cast to its class type; it stays null when the service hands
        /// back something else.
        /// </summary>
        protected SHDocVw.WebBrowserClass Explorer = null;
        protected SHDocVw.WebBrowser browser = null;	// Instance of InternetExplorer
        /// <summary>
        /// Replaced on each SetSite; OnEnter and OnLeave report focus changes to it.
        /// </summary>
        protected IInputObjectSite BandObjectSite = null;	// Explorer site instance
        /// <summary>
        /// Subscribers are called by OnExplorerAttached once SetSite has the browser.
        /// </summary>
        private EventHandler explorerAttachedHandler;
        private string _title;
        private string browserName = string.Empty;
        /// <summary>
        /// The three sizes start at -1 in both dimensions and are handed to the host by GetBandInfo
        /// until a caller changes them.
        /// </summary>
        private Size _minSize = new Size(-1, -1);
        private Size _maxSize = new Size(-1, -1);
        private Size _integralSize = new Size(-1, -1);
        #endregion

        /// <summary>
        /// Draws the parent window's themed background into a device context over the given
        /// rectangle, so a transparent band shows the toolbar behind it.
        /// </summary>
        [DllImport("uxtheme", ExactSpelling = true)]
        public extern static Int32 DrawThemeParentBackground(IntPtr hWnd, IntPtr hdc, ref Rectangle pRect);

        #region Constructors & Destructors
        /// <summary>
        /// Default constructor.
        /// Initialize the UserControl
        /// </summary>
        public WELSATRO64BitBandObject()
        {
            // Sets a transparent back colour, which the paint overrides check, and a 28 by 28
            // size.
            InitializeComponent();
            // Until the first note is saved, starting the notes program passes an empty quoted
            // argument.
            this.guidFileName = string.Empty;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Filled from the browser's Name in SetSite and cleared at the start of every SetSite.
        /// </summary>
        public string BrowserName
        {
            get
            {
                return browserName;
            }

            set
            {
                browserName = value;
            }
        }

        #endregion

        #region Events
        /// <summary>
        /// Events are send to the band object when the Explorer Window is attached
        /// </summary>
        public event EventHandler ExplorerAttached
        {
            // Synchronized locks the instance around add and remove, so two threads subscribing at
            // once can't lose either handler.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { explorerAttachedHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { explorerAttachedHandler -= value; }
        }

        #endregion

        #region Implementation of IDeskBand
        #region GetBandInfo
        /// <summary>
        /// Is called when the main Explorer window is initialized
        /// </summary>
        /// <param name="dwBandID">Id of the band that called the function</param>
        /// <param name="dwViewMode">Display mode of the explorer bar</param>
        /// <param name="dbi">Pointer to the DESKBANDINFO struct to be filled</param>
        public virtual void GetBandInfo(uint dwBandID, uint dwViewMode, ref DESKBANDINFO dbi)
        {
            // Every field is filled from the control's properties whatever dbi.dwMask asks for;
            // with the defaults, the minimum, maximum and integral sizes are all (-1,-1) and the
            // actual size is the control's, 28 by 28 unless resized.
            dbi.wszTitle = this.Title;
            dbi.ptActual.X = this.Size.Width;
            dbi.ptActual.Y = this.Size.Height;
            dbi.ptMaxSize.X = this.MaxSize.Width;
            dbi.ptMaxSize.Y = this.MaxSize.Height;
            dbi.ptMinSize.X = this.MinSize.Width;
            dbi.ptMinSize.Y = this.MinSize.Height;
            dbi.ptIntegral.X = this.IntegralSize.Width;
            dbi.ptIntegral.Y = this.IntegralSize.Height;
            // The five DBIM bits combined give 0x1F.
            dbi.dwModeFlags = DBIM.MINSIZE | DBIM.MAXSIZE | DBIM.INTEGRAL | DBIM.ACTUAL | DBIM.TITLE;
        }
        #endregion
        #region ShowDW
        /// <summary>
        /// The host calls this to show or hide the band; GetSite also hides the band before closing
        /// it.
        /// </summary>
        public virtual void ShowDW(bool fShow)
        {
            if (fShow)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }
        #endregion
        #region CloseDW
        public virtual void CloseDW(uint dwReserved)
        {
            // Disposing the control also destroys its window, in answer to the host closing the
            // band.
            Dispose(true);
        }
        #endregion
        #region ResizeBorderDW
        public virtual void ResizeBorderDW(IntPtr prcBorder,
                               object punkToolbarSite, bool fReserved)
        {
            // Not used & not implemented by IE;
        }
        #endregion
        #region GetWindow
        public virtual void GetWindow(out IntPtr phwnd)
        {
            // Reading Handle creates the control's window if it does not exist yet, so the host
            // gets a window to place in its toolbar.
            phwnd = this.Handle;
        }
        #endregion
        #region ContextSensitiveHelp
        public virtual void ContextSensitiveHelp(bool fEnterMode)
        {
            // not implemented by IE
        }
        #endregion
        #endregion

        #region Implementation of IObjectWithSite
        #region SetSite
        /// <summary>
        /// Called by the browser with its site when the band is created, and with null when it is taken down.
        /// The site's service provider hands out the browser.
        /// </summary>
        /// <param name="pUnkSite"></param>
        public virtual void SetSite(Object pUnkSite)
        {
            // The old site and browser are released and every browser field is cleared first, so a
            // repeated SetSite holds no earlier COM references and a null site leaves the band
            // detached.
            TORRADOR.GARVARO.Util.Safe.ReleaseComObject(this.BandObjectSite);
            TORRADOR.GARVARO.Util.Safe.ReleaseComObject(this.browser);
            this.BandObjectSite = null;
            this.browser = null;
            this.Explorer = null;
            this.BrowserName = string.Empty;

            // A site without IInputObjectSite is treated like null: the band stays detached and
            // ExplorerAttached is not raised.
            this.BandObjectSite = pUnkSite as IInputObjectSite;
            if (this.BandObjectSite != null)
            {
                // The site is cast to the OLE service provider and asked for the web-browser
                // application service as IWebBrowser2; a site without that provider makes the cast
                // throw back to the host.
                Guid SID_SWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
                Guid IID_IWebBrowser2 = new Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E");
                object webBrowser;
                ((_IServiceProvider)this.BandObjectSite).QueryService(ref SID_SWebBrowserApp, ref IID_IWebBrowser2, out webBrowser);
                // The hard cast throws if the service returned another type, while Explorer uses
                // as and can be left null.
                this.browser = (SHDocVw.WebBrowser)webBrowser;
                this.Explorer = webBrowser as SHDocVw.WebBrowserClass;
                this.BrowserName = this.browser.Name;
                // Raised only after browser and BrowserName are set, so handlers can use both.
                OnExplorerAttached(EventArgs.Empty);
            }
        }
        #endregion
        #region GetSite
        /// <summary>
        /// Returns the current set site object.  This is used by the band object to return the site object that is currently set
        /// </summary>
        /// <param name="riid"></param>
        /// <param name="ppvSite"></param>
        public virtual void GetSite(ref Guid riid, out object ppvSite)
        {
            // The site is handed out only in a process named IEXPLORE, compared without case, and
            // riid is not consulted. In any other host the band hides and disposes itself, any
            // failure of that teardown is swallowed, and null is returned.
            if (Process.GetCurrentProcess().ProcessName.Equals("IEXPLORE", StringComparison.OrdinalIgnoreCase))
            {
                ppvSite = this.BandObjectSite;
            }
            else
            {
                try
                {
                    this.ShowDW(false);
                    this.CloseDW(0);
                }
                catch
                {
                    // ignore
                }
                ppvSite = null;
            }
        }
        #endregion
        #endregion

        #region Implementation of IInputObject
        #region UIActivateIO
        /// <summary>
        /// On activation the control GetNextControl returns after the band, or the one before it
        /// when Shift is held, is selected, and then Focus is called on the band; a zero fActivate
        /// does nothing.
        /// </summary>
        public virtual void UIActivateIO(int fActivate, ref MSG Msg)
        {
            // Others application can call with both params as null
            if (fActivate != 0) // Activate command?
            {
                // Do we have a sibling control that we can set the focus to?
                Control sibling = this.GetNextControl(this, true);

                // If we are activating by Tabbing, move in the z-order
                if (Control.ModifierKeys == Keys.Shift)
                    sibling = this.GetNextControl(sibling, false);

                // Activate the sibling if there is one, then ourselves
                if (sibling != null)
                    sibling.Select();
                this.Focus();
            }
        }
        #endregion
        #region HasFocusIO
        public virtual int HasFocusIO()
        {
            // The COM convention is inverted against a boolean: 0 (S_OK) when focus is anywhere
            // inside the band, 1 (S_FALSE) otherwise; PreserveSig passes the number straight to
            // the host.
            if (this.ContainsFocus == false)
                return 1;
            else
                return 0;
        }
        #endregion
        #region TranslateAcceleratorIO
        public virtual int TranslateAcceleratorIO(ref MSG msg)
        {
            // Tab and F6 are the only keys treated here, and only on key-down.
            const byte VK_TAB = 0x09;
            const byte VK_F6 = 0x75;
            const uint WM_KEYDOWN = 0x100;

            // SelectNextControl moves among tab stops inside the band, including nested ones,
            // backward with Shift and without wrapping; at the last control it returns false, and
            // S_FALSE lets the host take the key and move focus out of the band.
            if (msg.message == WM_KEYDOWN &&
                (msg.wParam == VK_TAB || msg.wParam == VK_F6))
            {
                // If this was a VK_TAB, forward Tab/Shift-Tab calls to the container to handle;
                // it will eventually come back to IInputObjectSite.TranslateAcceleratorIO
                if (this.SelectNextControl(this.ActiveControl,
                            Control.ModifierKeys == Keys.Shift ? false : true, true, true, false))
                {
                    return 0; // S_OK
                }
            }
            return 1; // S_FALSE - We didn't handle the message, caller should call TranslateMessageEx
        }
        #endregion
        #endregion

        #region Self-registration
        [ComRegisterFunction]
        public static void Register(Type t)
        {
            // The braced form is used both as the key name under CLSID and as the value name in
            // the toolbar list.
            string guid = t.GUID.ToString("B");

            // CreateSubKey opens a key that already exists, so registering again overwrites the
            // values rather than failing.
            RegistryKey key = Registry.ClassesRoot.CreateSubKey("CLSID\\" + guid);
            RegistryKey k = key.CreateSubKey("Implemented Categories");

            // Get style and display attributes set on the bandobject class.
            BandObjectAttribute[] boAttrs = (BandObjectAttribute[])t.GetCustomAttributes(typeof(BandObjectAttribute), false);
            // Without a BandObjectAttribute the type name serves as both display name and help
            // text, and style 0 writes no category or toolbar entry; a null Name or HelpText in
            // the attribute keeps the type name, but Style is always taken from it.
            string name = t.Name, helpText = t.Name;
            BandObjectStyle style = 0;
            if (boAttrs.Length == 1)
            {
                if (boAttrs[0].Name != null)
                    name = boAttrs[0].Name;
                if (boAttrs[0].HelpText != null)
                    helpText = boAttrs[0].HelpText;
                style = boAttrs[0].Style;
            }

            // Setup the subkeys appropriately.		

            key.SetValue(null, name); // Band object name
            //Make sure the menu text is empty. Otherwise the band object appears as submenu
            key.SetValue("MenuText", string.Empty);
            key.SetValue("HelpText", helpText); //Status bar text
            //The toolauncher.dll file (Tool_X Launcher) is responsible for adding band objects to the Internet Explorer shortcut menu 
            //by doing something similar to tell the shell hosting Internet Explorer not to chain it to the shell’s own list of band objects
            key.SetValue("NoExplorer", 1);

            // Each style bit adds its own subkey under Implemented Categories, each with
            // NoExplorer set to 1; Windowed has no branch and writes nothing.
            if ((style & BandObjectStyle.Vertical) != 0)
            {
                RegistryKey vert = k.CreateSubKey("{00021493-0000-0000-C000-000000000046}");
                vert.SetValue("NoExplorer", 1);
            }

            if ((style & BandObjectStyle.Horizontal) != 0)
            {
                RegistryKey horz = k.CreateSubKey("{00021494-0000-0000-C000-000000000046}");
                horz.SetValue("NoExplorer", 1);
            }
            if ((style & BandObjectStyle.TaskbarToolBar) != 0)
            {
                RegistryKey taskbar = k.CreateSubKey("{00021492-0000-0000-C000-000000000046}");
                taskbar.SetValue("NoExplorer", 1);
            }
            // ExplorerToolbar adds the class to the machine-wide toolbar list instead, with the
            // CLSID as value name and the display name as data; writing under HKLM needs
            // administrator rights.
            if ((style & BandObjectStyle.ExplorerToolbar) != 0)
            {
                RegistryKey tb = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Internet Explorer\Toolbar");
                tb.SetValue(guid, name);
            }
        }

        /// <summary>
        /// Removes what Register wrote and other browser entries: the toolbar value, the CLSID
        /// tree, a per-user context-menu entry, the Extensions key of this class and two fixed
        /// Extensions keys.
        /// </summary>
        [ComUnregisterFunction]
        public static void Unregister(Type t)
        {
            string guid = t.GUID.ToString("B");

            // Open up the appropriate keys so we can unregister ourselves.
            RegistryKey tb = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Internet Explorer\Toolbar");
            tb.DeleteValue(guid, false);

            RegistryKey key = Registry.ClassesRoot.CreateSubKey("CLSID");
            // This overload has no flag for a missing key and throws if the CLSID tree is absent,
            // which stops the steps after it.
            key.DeleteSubKeyTree(guid);

            // The context-menu entry is removed by its name under the current user; false ignores
            // it when absent.
            RegistryKey keyv = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\MenuExt");
            keyv.DeleteSubKey(@"Create a Post-it® Note", false);

            RegistryKey keyvv = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Internet Explorer\Extensions\");
            keyvv.DeleteSubKeyTree(guid, false);

            RegistryKey remembd;
            // Each fixed Extensions key is deleted in its own try, because DeleteSubKeyTree throws
            // when the key is missing; the failure is logged and the next step still runs.
            try
            {
                remembd = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Internet Explorer\Extensions\");
                remembd.DeleteSubKeyTree("{2BAA7240-48A9-3349-B9D6-B57A71D43898}");
            }
            catch (Exception exc)
            {
                TORRADOR.GARVARO.Util.GARVAROLogger.Error(exc);
            }

            RegistryKey rembdwontorbond;
            try
            {
                rembdwontorbond = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Internet Explorer\Extensions\");
                rembdwontorbond.DeleteSubKeyTree("{119D2F38-2FEA-4CD3-B99B-3AA06B12488A}");
            }
            catch (Exception exx)
            {
                TORRADOR.GARVARO.Util.GARVAROLogger.Error(exx);
            }
        }

        #endregion

        #region Overridable methods
        /// <summary>
        /// Method is called when an event is send to the band object
        /// </summary>
        /// <param name="EventArgs"></param>
        protected virtual void OnExplorerAttached(EventArgs ea)
        {
            // With no subscribers the field is null and nothing is raised.
            if (explorerAttachedHandler != null)
                explorerAttachedHandler(this, ea);
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            // Reports focus gain (1) to the host site so it sends keys to the band; a site must
            // have been stored by SetSite.
            BandObjectSite.OnFocusChangeIS(this, 1);
        }

        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            // Reports focus loss (0) to the same site.
            BandObjectSite.OnFocusChangeIS(this, 0);
        }
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // With the transparent colour from InitializeComponent, the parent's themed background
            // is painted through the raw device context; GetHdc and ReleaseHdc must be paired,
            // since the Graphics can't draw while the handle is out.
            if (BackColor == Color.Transparent)
            {
                IntPtr hdc = e.Graphics.GetHdc();
                Rectangle r = e.ClipRectangle;

                DrawThemeParentBackground(this.Handle, hdc, ref r);
                e.Graphics.ReleaseHdc(hdc);
            }
            else
                base.OnPaintBackground(e);
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            // The same drawing repeats here, and while transparent base.OnPaint is skipped, so
            // Paint handlers are not raised.
            if (BackColor == Color.Transparent)
            {
                IntPtr hdc = e.Graphics.GetHdc();
                Rectangle r = e.ClipRectangle;

                DrawThemeParentBackground(this.Handle, hdc, ref r);
                e.Graphics.ReleaseHdc(hdc);
            }
            else
                base.OnPaint(e);
        }

        /// <summary>
        /// Initialize the control.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.BackColor = Color.Transparent;
            this.Name = "BandObject";
            this.Size = new System.Drawing.Size(28, 28);

            this.ResumeLayout(false);
        }

        /// <summary>
        /// Returns the current value of the Title property.  This is the Title that will be displayed to hosts that care.
        /// </summary>
        [Browsable(true), DefaultValue("")]
        public string Title
        {
            get
            {
                // Null until set; GetBandInfo copies it into the fixed 255-character title field,
                // which the marshaller cuts to fit.
                return _title;
            }
            set
            {
                _title = value;
            }
        }

        /// <summary>
        /// Returns the current value of the MinSize property.  This is the Minimum Size to which the window can be resized.
        /// </summary>
        [DefaultValue(typeof(Size), "-1,-1"), Browsable(true)]
        public Size MinSize
        {
            get
            {
                // A plain stored value; the host learns a new one only at its next GetBandInfo
                // call.
                return _minSize;
            }
            set
            {
                _minSize = value;
            }
        }

        /// <summary>
        /// Returns the current value of the MaxSize property.  This is the Maximum Size to which the window can be resized.
        /// </summary>
        [DefaultValue(typeof(Size), "-1,-1"), Browsable(true)]
        public Size MaxSize
        {
            get
            {
                return _maxSize;
            }
            set
            {
                _maxSize = value;
            }
        }

        /// <summary>
        /// Returns the current value of the IntegerSize property.  This is the preferred size of the band object, and
        /// must be evenly divisible into the Minimum and Maximum Size properties if they are specified.
        /// </summary>
        [DefaultValue(typeof(Size), "-1,-1"), Browsable(true)]
        public Size IntegralSize
        {
            get
            {
                return _integralSize;
            }
            set
            {
                _integralSize = value;
            }
        }

        #endregion


        #region member functions
        /// <summary>
        /// Gathers page title, address, selected content and first image, fills the note template,
        /// saves it to a new GUID-named file and returns its XML. An empty string comes back when
        /// the browser, document or selection is missing, or when building or saving fails. True
        /// reads the live browser and copies the selection itself; false uses the Title and path
        /// stored by a context-menu entry point, whose caller has already copied the selection.
        /// </summary>
        private string TunnelFrames(bool fromButton)
        {
            string rtnVal = string.Empty;
            m_garvaroPictBox = new TORRADOR.GARVARO.Lite.GARVAROPictBox();
            string strSelectedText = string.Empty;
            string strURL = string.Empty;
            string strSelectedHTML = string.Empty;
            string strName = string.Empty;
            rtfText = string.Empty;
            if (fromButton)
            {
                // These early returns leave guidFileName as it was, so a later launch still names
                // the previous note.
                if (this.browser == null)
                    return rtnVal;
                this.document = (HTMLDocument)this.browser.Document;
                if (this.document == null)
                    return rtnVal;
                if (this.document.selection == null)
                    return rtnVal;
                strURL = this.browser.LocationURL;
                strName = this.document.title;
                IHTMLDocument2 doc = (IHTMLDocument2)(this.browser.Document);
                // Frames are searched only when there are at least two; the first frame whose
                // selection type is not None and yields non-empty HTML ends the loop.
                mshtml.IHTMLFramesCollection2 framesCollection = this.document.frames;
                if (framesCollection != null)
                {
                    long collFrameCount = framesCollection.length;
                    if (collFrameCount > 1)
                    {
                        for (int i = 0; i < collFrameCount; i++)
                        {
                            object idx = i;
                            // Each frame is fetched again through the Document property, by an
                            // index boxed as object, which item takes.
                            IHTMLWindow2 frame_window = (IHTMLWindow2)((IHTMLDocument2)this.browser.Document).frames.item(ref idx);
                            // A failure reading any one frame is caught, and the loop goes on to
                            // the next.
                            try
                            {
                                if (frame_window != null)
                                {
                                    IHTMLDocument2 frame_document = frame_window.document;
                                    if (frame_document != null)
                                    {
                                        IHTMLSelectionObject src_document_selection = frame_document.selection;
                                        if (src_document_selection != null)
                                        {
                                            string type = src_document_selection.type;
                                            if (!string.IsNullOrEmpty(type) && type != "None")
                                            {
                                                Object objFrame = src_document_selection.createRange();
                                                if (objFrame != null)
                                                {
                                                    IHTMLTxtRange frame_range = (IHTMLTxtRange)objFrame;
                                                    if (frame_range != null)
                                                    {
                                                        strSelectedHTML = frame_range.htmlText;
                                                        // Both strings hold the range's HTML; rtfText is not
                                                        // set from a frame, only from the top document
                                                        // below.
                                                        strSelectedText = strSelectedHTML;
                                                        if (strSelectedText.Length > 0)
                                                            break;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                            catch
                            {
                                if (string.IsNullOrEmpty(strURL))
                                    strURL = string.Empty;
                            }

                        } /// end for
                    } /// end counter > 1

                }
                // When no frame gave a selection, the top document's own selection is used.
                if (strSelectedText.Length < 1)
                {
                    if (this.document != null)
                    {
                        IHTMLSelectionObject doc_selection = this.document.selection;
                        if (doc_selection != null)
                        {
                            string type = doc_selection.type;
                            if (!string.IsNullOrEmpty(type) && type != "None")
                            {
                                Object obj = doc_selection.createRange();
                                if (obj != null)
                                {
                                    IHTMLTxtRange doc_range = (IHTMLTxtRange)obj;
                                    if (doc_range != null)
                                    {
                                        strSelectedHTML = doc_range.htmlText;
                                        strSelectedText = strSelectedHTML;
                                        rtfText = strSelectedHTML;
                                    }
                                }
                            }
                        }
                    }
                }
                // The clipboard is emptied and Copy is run on the top-level document, putting the
                // selection on the clipboard for the RTF and image steps below.
                Clipboard.Clear();
                doc.execCommand("Copy", false, null);
            }
            else
            {
                try
                {
                    // Context-menu path: the title and URL were stored by the entry point just
                    // before this call.
                    strName = this.Title;
                    strURL = this.path;
                }
                catch (Exception)
                {

                }
            }

            Image img = null;

            try
            {
                // The clipboard RTF replaces what rtfText held, so any RTF on the clipboard is
                // what the note carries; without RTF, GetData yields null and rtfText becomes
                // null.
                string rtf = (string)Clipboard.GetData(DataFormats.Rtf);
                // Hyperlink field instructions are cut out: the text is split at each instruction
                // start, and a piece beginning with the rest of the keyword loses everything
                // through its first closing brace. For example {\field{\*\fldinst HYPERLINK
                // "u"}{\fldrslt x}} becomes {\field{\fldrslt x}}, keeping the link text.
                if (!string.IsNullOrEmpty(rtf) && rtf.Contains(@"{\*\fldinst HYPERLINK"))
                {
                    var rtfSplit = rtf.Split(new[] { @"{\*\fldinst HYPER" }, StringSplitOptions.None);
                    if (rtfSplit != null && rtfSplit.Length > 0)
                    {
                        rtf = string.Empty;
                        for (int i = 0; i < rtfSplit.Length; i++)
                        {
                            if (rtfSplit[i].StartsWith(@"LINK"))
                            {
                                var idx = rtfSplit[i].IndexOf(@"}");
                                rtfSplit[i] = rtfSplit[i].Remove(0, idx + 1);
                            }
                            rtf += rtfSplit[i];
                        }
                        rtfText = rtf;
                    }
                    else
                        rtfText = rtf;
                }
                else
                    rtfText = rtf;
                // This sets selectedImagePath, which the format choice below reads, so it must
                // come first.
                img = GetClipBoardFirstImage(strURL);

                this.currentImage = new TORRADOR.GARVARO.Lite.GARVAROImage();
                // The format follows the address ending, case-insensitive, in this order; for
                // example photo.png selects Png, while photo.jpg matches none and takes the loaded
                // image's own RawFormat.
                if (this.selectedImagePath.EndsWith("Bmp", StringComparison.OrdinalIgnoreCase))
                    this.currentImage.SetBOBData(ImageFormat.Bmp);
                else if (this.selectedImagePath.EndsWith("Jpeg", StringComparison.OrdinalIgnoreCase))
                    this.currentImage.SetBOBData(ImageFormat.Jpeg);
                else if (this.selectedImagePath.EndsWith("Gif", StringComparison.OrdinalIgnoreCase))
                    this.currentImage.SetBOBData(ImageFormat.Gif);
                else if (this.selectedImagePath.EndsWith("Png", StringComparison.OrdinalIgnoreCase))
                    this.currentImage.SetBOBData(ImageFormat.Png);
                else if (this.selectedImagePath.EndsWith("Wmf", StringComparison.OrdinalIgnoreCase))
                    this.currentImage.SetBOBData(ImageFormat.Wmf);
                else if (this.selectedImagePath.EndsWith("Emf", StringComparison.OrdinalIgnoreCase))
                    this.currentImage.SetBOBData(ImageFormat.Emf);
                else if (this.selectedImagePath.EndsWith("MemoryBmp", StringComparison.OrdinalIgnoreCase))
                    this.currentImage.SetBOBData(ImageFormat.MemoryBmp);
                else
                    this.currentImage.SetBOBData(img.RawFormat);
                this.currentImage.Image = img;
                this.m_garvaroPictBox.LoadImage(this.currentImage, true);
                // The page address becomes the picture box's command and the page title its
                // tooltip, which SaveXML writes into the logo.
                this.m_garvaroPictBox.CommandPath = strURL;
                this.m_garvaroPictBox.ToolTip = strName;
            }
            catch (Exception)
            {

            }

            // IDS_NOTE is parsed outside any try, so a template that isn't valid XML throws out of
            // this method; it must hold an inner and an rtf element for the steps below.
            string xmlContens = Resources.IDS_CONTENTS;
            XmlDocument xdoc = new XmlDocument();
            xdoc.LoadXml(Resources.IDS_NOTE);


            // Each value is padded with one space on either side, so a title of News becomes "
            // News " and a null one just two spaces.
            xmlContens = xmlContens.Replace(@"%title%", @" " + strName + @" ");
            xmlContens = xmlContens.Replace(@"%url%", @" " + strURL + @" ");
            xmlContens = xmlContens.Replace(@"%selection%", @" " + rtfText + @" ");

            XmlElement root = xdoc.DocumentElement;

            // Three parts joined by CRLF: the padded title, URL and selection.
            string plainTextXML = string.Empty;
            string newLine = "\r\n";

            plainTextXML += @" " + strName + @" ";
            plainTextXML += newLine;
            plainTextXML += @" " + strURL + @" ";
            plainTextXML += newLine;
            plainTextXML += @" " + rtfText + @" ";

            // Any failure from here on, such as a template without inner or rtf or a missing notes
            // folder, is swallowed; the result stays empty and guidFileName keeps its previous
            // value.
            try
            {
                XmlNode xmlPlainText = xdoc.CreateNode(XmlNodeType.Element, "plaintext", xdoc.NamespaceURI);
                xmlPlainText.InnerText = plainTextXML;
                root.AppendChild(xmlPlainText);

                XmlNodeList xnlInnerText = root.GetElementsByTagName("inner");
                XmlNode xmlInner = xnlInnerText[0];

                XmlNodeList xnlRTF = root.GetElementsByTagName("rtf");
                XmlNode xmlRTF = xnlRTF[0];
                // The rtf element is already in the document, so AppendChild moves it to be the
                // last child of the first inner element; the filled contents text then goes inside
                // it.
                xmlInner.AppendChild(xmlRTF);

                XmlNode xmlcontents = xdoc.CreateNode(XmlNodeType.Element, "contents", xdoc.NamespaceURI);
                xmlcontents.InnerText = xmlContens;
                xmlRTF.AppendChild(xmlcontents);

                // A logo is added only when an image was obtained, and it is appended even if
                // SaveXML writes nothing into it.
                if (img != null)
                {
                    XmlElement xmlLogo = xdoc.CreateElement("logo");
                    SaveXML(xmlLogo);
                    xmlInner.AppendChild(xmlLogo);
                }

                Guid g = Guid.NewGuid();
                // On major version 6 the note goes to the LocalLow notes folder: Low is appended
                // to the local application-data path, so AppData\Local becomes
                // AppData\LocalLow\Notes. Other versions use a folder under roaming application
                // data; either folder must already exist.
                if (System.Environment.OSVersion.Version.Major == 6)
                {
                    xdoc.Save(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"Low\Notes\" + g.ToString() + ".xml");
                    // The returned XML and guidFileName are set only after Save succeeds.
                    rtnVal = xdoc.InnerXml;
                    this.guidFileName = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"Low\Notes\" + g.ToString() + ".xml";
                }
                else
                {
                    xdoc.Save(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\PELDERIO\PDNotes\Notes\" + g.ToString() + ".xml");
                    rtnVal = xdoc.InnerXml;
                    this.guidFileName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\PELDERIO\PDNotes\Notes\" + g.ToString() + ".xml";
                }

                // Clears the clipboard once the note is saved, removing the copied selection.
                Clipboard.Clear();
            }
            catch
            {

            }

            return rtnVal;
        }
        #endregion

        /// <summary>
        /// Writes the picture box's image into the logo: align and transparency attributes,
        /// optional command and tooltip children, and an image element with display properties and
        /// uuencoded bitmap bytes. One catch-all covers it, so a failure stops writing and keeps
        /// what was added so far; the result is always 0.
        /// </summary>
        private int SaveXML(XmlElement xmlLogo)
        {
            Stream imgStream = null;
            try
            {
                if (this.m_garvaroPictBox.HasImage)
                {
                    /* Set Logo attributes */
                    xmlLogo.SetAttribute("align",
                                         ((int)(this.m_garvaroPictBox.ImageAlignment + 1)).ToString());
                    xmlLogo.SetAttribute("transparent",
                                         ((int)(this.m_garvaroPictBox.Transparency + 1)).ToString());
                    // Command and tooltip children are written only when non-empty.
                    if (this.m_garvaroPictBox.CommandPath.Length > 0)
                        TORRADOR.GARVARO.Util.XMLUtil.SetChildElement(xmlLogo, "command",
                                                            this.m_garvaroPictBox.CommandPath);
                    if (this.m_garvaroPictBox.ToolTip.Length > 0)
                        TORRADOR.GARVARO.Util.XMLUtil.SetChildElement(xmlLogo, "tooltip",
                                                            this.m_garvaroPictBox.ToolTip);

                    XmlElement xmlImg = xmlLogo.OwnerDocument.CreateElement("image");

                    // Set logo info
                    try
                    {
                        // The type and id children both take the image's ImageID as a number; each
                        // has its own try, so one failing leaves the other.
                        TORRADOR.GARVARO.Util.XMLUtil.SetChildElement(xmlImg, "type", ((int)currentImage.ImageID).ToString());
                    }
                    catch { }
                    try
                    {
                        TORRADOR.GARVARO.Util.XMLUtil.SetChildElement(xmlImg, "id", ((int)currentImage.ImageID).ToString());
                    }
                    catch
                    { }

                    /* Create imageprop node */
                    XmlElement ImagePropNode = xmlLogo.OwnerDocument.CreateElement("imageprop");
                    // The XMLUtil Size overload writes "width,height", for example 640,480.
                    TORRADOR.GARVARO.Util.XMLUtil.SetChildElement(ImagePropNode, "size",
                                                        this.m_garvaroPictBox.SaveImage.Size);
                    TORRADOR.GARVARO.Util.XMLUtil.SetChildElement(ImagePropNode, "scale",
                                                        this.currentImage.PersistScale.ToString());
                    try
                    {
                        // Here transparency is stored without the plus-one offset, so a value of 0
                        // is "0" here and "1" in the attribute.
                        Int32 iTransChoice = System.Convert.ToInt32(m_garvaroPictBox.Transparency);
                        string strTransChoice = iTransChoice.ToString();
                        TORRADOR.GARVARO.Util.XMLUtil.SetChildElement(ImagePropNode, "transparent", strTransChoice);
                    }
                    catch
                    {

                    }


                    /* Create bob node */
                    XmlElement xmlData = xmlLogo.OwnerDocument.CreateElement("bob");
                    // The bob element gets an id element with id, type and length children, plus a
                    // bobdata child holding the encoded bytes.
                    XmlElement xmlID = xmlData.OwnerDocument.CreateElement("id");
                    xmlData.AppendChild(xmlID);
                    TORRADOR.GARVARO.Util.XMLUtil.SetChildElement(xmlID, "id",
                                                        ((int)currentImage.ImageID).ToString());
                    TORRADOR.GARVARO.Util.XMLUtil.SetChildElement(xmlID, "type",
                                                        ((int)TORRADOR.GARVARO.Util.BOBID.DWImageID(TORRADOR.GARVARO.Util.BOBID.BOB_BMP)).ToString());
                    // Passing 0 makes GetImageStream save a bitmap, which matches the BMP type
                    // written just above.
                    uint bobDataType = 0;

                    // The image is rendered without its scale; the scale is kept separately in
                    // imageprop.
                    Image bobData =
                        this.m_garvaroPictBox.Transform(
                                TORRADOR.GARVARO.Lite.GARVAROPictBox.TRANSFORM.EXCLUDE_SCALE);

                    imgStream = GetImageStream(ref bobDataType, bobData);

                    // The stream is read in one call; if Read returns fewer bytes than its length,
                    // neither data nor length is written.
                    int nlen = (int)imgStream.Length;

                    byte[] bobBytes = new byte[nlen];

                    int nNumBytes = imgStream.Read(bobBytes, 0, nlen);
                    if (nNumBytes == nlen)
                    {
                        uint dwuuIDLen = 0;
                        byte[] uuencodedBob = null;
                        try
                        {
                            // The uuencoded text has lines of at most 45 bytes, each led by its
                            // length character, then a closing ` line; 100 bytes give lines of 45,
                            // 45 and 10, that is 62+62+18+2 = 144 characters. The length child
                            // records the 100 raw bytes.
                            if (TORRADOR.GARVARO.Util.uucode.uuencode(bobBytes, (uint)nNumBytes, ref uuencodedBob, ref dwuuIDLen))
                            {
                                TORRADOR.GARVARO.Util.XMLUtil.SetChildElement(xmlData, "bobdata", Encoding.ASCII.GetString(uuencodedBob));
                                TORRADOR.GARVARO.Util.XMLUtil.SetChildElement(xmlID, "length", nlen);
                            }
                        }
                        catch
                        {

                        }
                    }

                    // The pieces are attached to the logo only after all are built.
                    xmlImg.AppendChild(ImagePropNode);
                    xmlImg.AppendChild(xmlData);
                    xmlLogo.AppendChild(xmlImg);
                }
            }
            catch
            {

            }
            finally
            {
                // The finally runs on every path, including the catch, so the temporary stream is
                // disposed once it exists.
                TORRADOR.GARVARO.Util.Safe.Dispose(imgStream);
            }
            return 0;
        }

        /// <summary>
        /// Saves the image into a new temporary stream in the format dwType names and rewinds it; 0
        /// or the DIB id save BMP and set dwType to the DIB id, and an unknown id also saves BMP.
        /// After a failure the stream comes back as it stands, not rewound, or null if it was never
        /// created.
        /// </summary>
        private Stream GetImageStream(ref UInt32 dwType, Image theImage)
        {
            Stream theBob = null;
            try
            {
                theBob = new TORRADOR.GARVARO.Util.TempFileStream();
                UInt32 dibType = TORRADOR.GARVARO.Util.BOBID.DWImageID(TORRADOR.GARVARO.Util.BOBID.BOB_DIB);
                if ((dwType == dibType) || (dwType == 0))
                {
                    ImageFormat f = ImageFormat.Bmp;
                    theImage.Save(theBob, f);
                    dwType = dibType;
                }
                else if (dwType == TORRADOR.GARVARO.Util.BOBID.DWImageID(TORRADOR.GARVARO.Util.BOBID.BOB_DIB))
                {
                    theImage.Save(theBob, ImageFormat.Bmp);
                }
                else if (dwType == TORRADOR.GARVARO.Util.BOBID.DWImageID(TORRADOR.GARVARO.Util.BOBID.BOB_JPG))
                {
                    theImage.Save(theBob, ImageFormat.Jpeg);
                }
                else if (dwType == TORRADOR.GARVARO.Util.BOBID.DWImageID(TORRADOR.GARVARO.Util.BOBID.BOB_GIF))
                {
                    theImage.Save(theBob, ImageFormat.Gif);
                }
                else if (dwType == TORRADOR.GARVARO.Util.BOBID.DWImageID(TORRADOR.GARVARO.Util.BOBID.BOB_PNG))
                {
                    theImage.Save(theBob, ImageFormat.Png);
                }
                else if (dwType == TORRADOR.GARVARO.Util.BOBID.DWImageID(TORRADOR.GARVARO.Util.BOBID.BOB_WMF))
                {
                    theImage.Save(theBob, ImageFormat.Wmf);
                }
                else if (dwType == TORRADOR.GARVARO.Util.BOBID.DWImageID(TORRADOR.GARVARO.Util.BOBID.BOB_EMF))
                {
                    theImage.Save(theBob, ImageFormat.Emf);
                }
                else if (dwType == TORRADOR.GARVARO.Util.BOBID.DWImageID(TORRADOR.GARVARO.Util.BOBID.BOB_MEMORYBMP))
                {
                    // The MemoryBmp id is written out as PNG.
                    theImage.Save(theBob, ImageFormat.Png);
                }
                else
                {
                    theImage.Save(theBob, ImageFormat.Bmp);
                }
                // Rewound so the caller's Read starts at the first byte.
                theBob.Seek(0, SeekOrigin.Begin);
            }
            catch
            {

            }
            return theBob;
        }

        /// <summary>
        /// Finds the first img tag in the clipboard's HTML fragment, makes its src absolute against
        /// the fragment's source URL or htmlURL, records it in selectedImagePath, then downloads
        /// and decodes it. With no HTML on the clipboard the clipboard bitmap is returned, if any,
        /// and selectedImagePath stays empty; without a tag or a working download the result is
        /// null.
        /// </summary>
        private Image GetClipBoardFirstImage(string htmlURL)
        {
            Image imgAns = null;
            selectedImagePath = string.Empty;
            string txtHTML = (string)Clipboard.GetData("HTML Format");
            if (string.IsNullOrEmpty(txtHTML))//Image Format
            {
                try
                {
                    Bitmap bmap = (Bitmap)Clipboard.GetImage();
                    if (bmap != null)
                    {
                        return bmap;
                    }
                }
                catch
                {
                }
                return null;
            }
            string txtURL = string.Empty;

            // The source address is the rest of its header line; without one, the page's own.
            int iSourceURL = txtHTML.IndexOf(@"SourceURL:");
            string firstBaseUrl = iSourceURL < 0 ? htmlURL : txtHTML.Substring(iSourceURL + 10).Split('\r', '\n')[0];
            txtURL = firstBaseUrl;

            // Only the text from the StartFragment marker to the end of the EndFragment marker,
            // whose 18 characters are kept, is used; a missing marker makes Remove throw, and the
            // caller's catch swallows it.
            string HTMLFragment = txtHTML.Remove(0, txtHTML.IndexOf("<!--StartFragment-->"));
            HTMLFragment = HTMLFragment.Remove(HTMLFragment.IndexOf("<!--EndFragment-->") + 18);

            txtHTML = HTMLFragment;
            txtHTML = RemoveScriptTags(txtHTML);

            if (string.IsNullOrEmpty(txtHTML))
                return null;

            char[] imgSeperator = new char[] { '<' };
            // Splitting on < gives one piece per tag, and the first piece starting with img, in
            // any case, is the image tag; <p><img src="a.png"> yields "", "p>" and img
            // src="a.png">.
            string[] splitTags = txtHTML.Split(imgSeperator, StringSplitOptions.None);
            string imgTag = string.Empty;

            for (int i = 0; i < splitTags.Length; i++)
            {
                if (splitTags[i].StartsWith(@"img", StringComparison.OrdinalIgnoreCase))
                {
                    imgTag = splitTags[i];
                    break;
                }
            }
            if (string.IsNullOrEmpty(imgTag))
                return null;

            // A src starting a new line is joined with a space so the split finds it; the first
            // piece not starting with img is the rest after src=.
            imgTag = imgTag.Replace("\nsrc", @" src");
            var strImgTag = imgTag.Split(new[] { @" src=" }, StringSplitOptions.None);
            if (strImgTag.Length <= 0)
                return null;
            else
            {
                for (int i = 0; i < strImgTag.Length; i++)
                {
                    if (!strImgTag[i].StartsWith("img", StringComparison.OrdinalIgnoreCase))
                    {
                        imgTag = strImgTag[i];
                        break;
                    }
                }
            }
            if (string.IsNullOrEmpty(imgTag))
                return null;

            char[] imgSrc = new char[] { '"' };
            // Splitting on double quotes puts the quoted src value in element 1: "a.png"> gives
            // "", a.png and >.
            var img = imgTag.Split(imgSrc, StringSplitOptions.None);

            var strTmp = txtURL.Split(new[] { @"/" }, StringSplitOptions.None);
            if (!strTmp[strTmp.Length - 1].EndsWith(@"/"))
            {
                txtURL = string.Empty;
                for (int i = 0; i < strTmp.Length - 1; i++)
                {
                    txtURL = txtURL + strTmp[i] + @"/";
                }
            }
            if (!string.IsNullOrEmpty(img[1]))
            {
                if (img[1].Contains(@".jpg") || img[1].Contains(@".gif") || img[1].Contains(@".bmp") || img[1].Contains(@".tiff") ||
                   img[1].Contains(@".png") || img[1].Contains(".jpeg") || img[1].Contains(@"http"))
                {
                    if (img[1].StartsWith(@"http"))
                    {
                        if (img[1].EndsWith(@".jpg") || img[1].EndsWith(@".gif") || img[1].EndsWith(@".bmp") || img[1].EndsWith(@".tiff") ||
                            img[1].EndsWith(@".png") || img[1].EndsWith(@".png"))
                        {
                            txtURL = img[1];
                        }
                        else if (img[1].Contains(@".jpg"))//Trim anything appended to the image url
                        {
                            txtURL = img[1].Remove(img[1].IndexOf(@".jpg") + 4);
                        }
                        else if (img[1].Contains(@".gif"))//Trim anything appended to the image url
                        {
                            txtURL = img[1].Remove(img[1].IndexOf(@".gif") + 4);
                        }
                        else if (img[1].Contains(@".bmp"))//Trim anything appended to the image url
                        {
                            txtURL = img[1].Remove(img[1].IndexOf(@".bmp") + 4);
                        }
                        else if (img[1].Contains(@".tiff"))//Trim anything appended to the image url
                        {
                            txtURL = img[1].Remove(img[1].IndexOf(@".tiff") + 5);
                        }
                        else if (img[1].Contains(@".png"))//Trim anything appended to the image url
                        {
                            txtURL = img[1].Remove(img[1].IndexOf(@".png") + 4);
                        }
                        else if (img[1].Contains(".jpeg"))//Trim anything appended to the image url
                        {
                            txtURL = img[1].Remove(img[1].IndexOf(@".jpeg") + 5);
                        }
                        else
                        {
                            txtURL = img[1];
                        }

                    }
                    else if (img[1].Contains(@".org") || img[1].Contains(@".com") || img[1].Contains(@".net"))
                    {
                        if (img[1].Contains(@"http"))
                        {
                            txtURL = img[1];
                        }
                        else
                        {
                            txtURL = @"http:" + img[1];
                        }

                    }
                    else if (img[1].StartsWith(@"\") || img[1].StartsWith(@"/"))
                    {
                        txtURL = txtURL + img[1].Remove(0, 1);
                    }
                    else
                    {
                        txtURL = txtURL + img[1];
                    }
                }
                else
                {
                    txtURL = txtURL + img[1];
                }

            }

            // Recorded before the download, so TunnelFrames sees the address even when fetching
            // fails.
            selectedImagePath = txtURL;

            try
            {

                //Allow to perform lookup on relative URL's
                Assembly assembly = Assembly.GetAssembly(typeof(SettingsSection));
                if (null != assembly)
                {
                    Type settingsSectionType = assembly.GetType("System.Net.Configuration.SettingsSectionInternal");
                    if (null != settingsSectionType)
                    {
                        object anInstance = settingsSectionType.InvokeMember("Section",
                          BindingFlags.Static | BindingFlags.GetProperty | BindingFlags.NonPublic, null, null,
                          new object[0]);
                        if (null != anInstance)
                        {
                            FieldInfo aUseUnsafeHeaderParsing = settingsSectionType.GetField(
                                "useUnsafeHeaderParsing", BindingFlags.NonPublic | BindingFlags.Instance);
                            if (null != aUseUnsafeHeaderParsing)
                            {
                                aUseUnsafeHeaderParsing.SetValue(anInstance, true);
                            }
                        }
                    }
                }


                // A relative or malformed address makes the Uri constructor throw, which lands in
                // the catch like a failed download.
                Uri address = new Uri(txtURL);

                var source = new WebClient();

                var sourceBuffer = source.DownloadData(address);

                var memStream = new MemoryStream(sourceBuffer);
                // The memory stream is left open, since Image.FromStream needs its stream for as
                // long as the image is used.
                Image imgOriginal = Image.FromStream(memStream);

                imgAns = imgOriginal;


            }
            catch (Exception exe)
            {
                // Only a failure whose message contains 404 is retried: the base address is split
                // on backslashes and rebuilt through the first later segment holding a dot, so
                // C:\dir\pic.png\extra becomes C:\dir\pic.png. A failed retry falls through to
                // null.
                if (exe.Message.Contains(@"404"))
                {
                    try
                    {
                        var arrURLSplit = firstBaseUrl.Split(new[] { @"\" }, StringSplitOptions.None);//Check if it is a local URL
                        firstBaseUrl = string.Empty;
                        for (int i = 0; i < arrURLSplit.Length; i++)
                        {
                            if (i == 0)
                            {
                                firstBaseUrl += arrURLSplit[i];
                            }
                            else
                            {
                                firstBaseUrl = firstBaseUrl + @"\" + arrURLSplit[i];
                                if (arrURLSplit[i].Contains(@"."))
                                {
                                    break;
                                }
                            }

                        }
                        Uri firstAddress = new Uri(firstBaseUrl);

                        var firstSource = new WebClient();

                        var firstSourceBuffer = firstSource.DownloadData(firstAddress);

                        var firstMemStream = new MemoryStream(firstSourceBuffer);
                        Image imgfirst = Image.FromStream(firstMemStream);

                        return imgfirst;

                    }
                    catch
                    {
                    }
                }
                // Any other failure, or a failed retry, gives null.
                imgAns = null;
            }
            return imgAns;

        }

        /// <summary>
        /// Removes script elements: the text is split on &lt;scr ignoring case, and each piece
        /// beginning with ipt loses everything through its closing tag, whose 9 characters are
        /// counted; a&lt;script&gt;x&lt;/script&gt;b becomes ab. Without a closing tag IndexOf
        /// gives -1 and only the first 8 characters go. The case of the remaining text is kept.
        /// </summary>
        public string RemoveScriptTags(string htmlContent)
        {
            string strHtml = htmlContent.ToLower();
            if (strHtml.Contains(@"<script"))
            {
                var strScriptTags = System.Text.RegularExpressions.Regex.Split(htmlContent, @"<scr", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                strHtml = string.Empty;
                for (int i = 0; i < strScriptTags.Length; i++)
                {
                    if (strScriptTags[i].StartsWith("ipt", StringComparison.OrdinalIgnoreCase))
                    {
                        strScriptTags[i] = strScriptTags[i].Remove(0, strScriptTags[i].IndexOf(@"</script>", StringComparison.OrdinalIgnoreCase) + 9);
                    }

                    strHtml += strScriptTags[i];
                }
                return strHtml;
            }
            else
                return htmlContent;
        }

        /// <summary>
        /// With no window object it works from the attached browser; with one, it copies that
        /// window's selection and stores its title and URL for TunnelFrames(false). Failures there
        /// are swallowed, and the notes program is then started whether or not a note was made.
        /// </summary>
        public void ProcessContextMenu(Object varUnk, object varEvent)
        {
            try
            {
                if (varUnk == null)
                {
                    TunnelFrames(true);
                }
                else
                {
                    try
                    {
                        // The as cast gives null for any other object, so the next line throws and
                        // the inner catch swallows it.
                        HTMLWindow2Class browserWindow = varUnk as HTMLWindow2Class;
                        IHTMLDocument2 doc = browserWindow.IHTMLWindow2_get_document();
                        // The window's copy command puts its selection on the clipboard before
                        // TunnelFrames reads it.
                        doc.execCommand("copy", false, null);
                        this.Title = doc.title;
                        this.path = doc.url;
                        TunnelFrames(false);
                    }
                    catch (Exception)
                    {
                        //Context menu loads for fraction of a second & cause exceptions like trying to access HTML elements or cookies from here
                        //ignore any resulting exceptions
                    }
                }
            }
            catch (Exception)
            {
                //unhandled exception occurs while selecting an item from the context menu for the first time. also disabled Internet Explorers handling of unhandled exceptions from the registry
                //ignore any resulting exceptions
            }
            try
            {
                // When a notes process is already running, nothing is started and the new note
                // just stays in its folder. Otherwise the executable is looked for where the
                // 64Version folder and assembly name are cut from the assembly path, so
                // ...\app\64Version\ValraTo.dll yields ...\app\ plus the executable's name.
                if (Process.GetProcessesByName("PDNotes").Length > 0)
                {
                }
                else
                {
                    //Get the absolute path of the .NET application executable file
                    String absolutePath = Assembly.GetExecutingAssembly().Location.Replace("64Version" + Path.DirectorySeparatorChar + "ValraTo.dll", "") + "PDNotes.exe";
                    //open the absolute path of 32 bit .NET application executable file because 64 bit .NET not supported

                    ProcessStartInfo info = new ProcessStartInfo(absolutePath);
                    // The note path is passed quoted as the only argument, so spaces survive; it
                    // is empty before the first saved note and keeps the previous path when the
                    // last attempt failed.
                    info.Arguments = "\"" + this.guidFileName + "\"";
                    System.Diagnostics.Process.Start(info);
                }
            }
            catch (Exception exe)
            {
                // Only a failure to find or start the executable reaches this log; earlier errors
                // were swallowed above.
                TORRADOR.GARVARO.Util.GARVAROLogger.Error(exe);
            }
        }

        /// <summary>
        /// Start a 32 bit exe when 64 bit IE calls a method
        /// </summary>
        /// <param name="varUnk"></param>
        public void Process64BitContextMenu(object varUnk)
        {
            // Works like the window branch of ProcessContextMenu but takes the document itself and
            // does not start the notes program; errors are logged.
            try
            {
                HTMLDocument browserWindow = varUnk as HTMLDocument;
                browserWindow.execCommand("copy", false, null);
                this.Title = browserWindow.title;
                this.path = browserWindow.url;
                TunnelFrames(false);
            }
            catch (Exception exe)
            {
                TORRADOR.GARVARO.Util.GARVAROLogger.Error(exe);
            }
        }
        /// <summary>
        /// Path of the Browser Helper Objects key, relative to a registry hive.
        /// </summary>
        public static string BHOKEYNAME = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects";
    }//End class
}//End namespace
