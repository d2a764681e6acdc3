/*
 * Each test opens a page in the browser form and drives the toolbar band loaded beside it, as the
 * browser would. The first checks that exactly one band sits in the toolbar with its button,
 * tooltip, title and minimum size, hides it, then unregisters the assembly and checks that a new
 * form loads no band. The second moves focus with F6 and Tab through the form's own key handling.
 * The third asks the band for its site and checks that it closes itself.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BrowserStandIn;
using ValraTo;
using Xunit;

/// <summary>
/// The toolbar band as the browser stand-in loads it from its registration and drives it.
/// </summary>
public class BandTests
{
    private const string PageHtml = "<html><head><title>Birds</title></head><body><p>Owls and <a href=\"http://127.0.0.1/larks.html\">larks</a>.</p></body></html>";

    [Fact]
    public void RegisteredBandShowsWithItsButtonAndUnregisteredBandDoesNot()
    {
        using (BrowserForm form = Browser.Open(PageHtml, "http://127.0.0.1/birds.html"))
        {
            // Single() fails the test unless exactly one band was loaded from the registration.
            WELSATRO64BitBandObject band = (WELSATRO64BitBandObject)form.Bands.Single();
            Button button = Browser.BandButton(form);
            Assert.Same(form.Toolbar, band.Parent);
            Assert.True(band.Visible && button.Visible);
            // The tooltip is a private field of the band, so it is read by reflection; renaming
            // the field breaks this line, not the band.
            ToolTip toolTip = (ToolTip)band.GetType().GetField("toolTip1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(band);
            Assert.StartsWith("Create a ", toolTip.GetToolTip(button));
            Assert.Equal("Windows Internet Explorer", band.BrowserName);

            DESKBANDINFO dbi = form.BandInfos.Single();
            Assert.Equal(band.Title, dbi.wszTitle);
            Assert.Equal(38, dbi.ptMinSize.X);
            Assert.Equal(21, dbi.ptMinSize.Y);

            ((IDeskBand)band).ShowDW(false);
            Assert.False(band.Visible);
        }

        // Register returns 0 on success; after this call the band's unregister function has run,
        // so the fresh form below, built from a temporary copy of the page, must find no band to
        // load.
        Assert.Equal(0, BrowserStandIn.Program.Register(Browser.BandAssembly, false));
        string page = System.IO.Path.GetTempFileName();
        System.IO.File.WriteAllText(page, PageHtml);
        using (BrowserForm form = new BrowserForm(page, "http://127.0.0.1/birds.html", false))
        {
            Assert.Empty(form.Bands);
        }
    }

    [Fact]
    public void FocusAndKeysGoToTheBandAsTheBrowserRoutesThem()
    {
        using (BrowserForm form = Browser.Open(PageHtml, "http://127.0.0.1/birds.html"))
        {
            IInputObject band = (IInputObject)form.Bands.Single();
            // ProcessCmdKey is protected, so the test calls it through reflection with the key it
            // wants routed; it returns true when the form or band handled the key.
            MethodInfo processKey = typeof(BrowserForm).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance);
            Message key = Message.Create(form.Handle, 0x100, IntPtr.Zero, IntPtr.Zero);

            // F6 from the page activates the band: its button takes the focus and the site hears of it.
            form.PageView.Focus();
            Ui.Pump();
            Assert.True((bool)processKey.Invoke(form, new object[] { key, Keys.F6 }));
            Ui.Pump();
            Assert.True(Browser.BandButton(form).Focused);
            // HasFocusIO answers 0 while the band holds the focus and 1 once it has given it up,
            // which is checked after the Tab below.
            Assert.Equal(0, band.HasFocusIO());
            Assert.Same(band, form.Site.FocusedBand);

            // Tab past the band's last control is not the band's to take: the focus goes back to the page.
            Assert.True((bool)processKey.Invoke(form, new object[] { key, Keys.Tab }));
            Ui.Pump();
            Assert.True(form.PageView.Focused);
            Assert.Equal(1, band.HasFocusIO());
            Assert.Null(form.Site.FocusedBand);
        }
    }

    [Fact]
    public void GetSiteOutsideTheBrowserProcessClosesTheBand()
    {
        using (BrowserForm form = Browser.Open(PageHtml, "http://127.0.0.1/birds.html"))
        {
            WELSATRO64BitBandObject band = (WELSATRO64BitBandObject)form.Bands.Single();
            // Asked from outside the browser's process, GetSite gives back no site and disposes
            // the band, so later calls on it must not be expected to work.
            Guid iid = typeof(IInputObjectSite).GUID;
            object site;
            ((IObjectWithSite)band).GetSite(ref iid, out site);
            Assert.Null(site);
            Assert.True(band.IsDisposed);
        }
    }
}
