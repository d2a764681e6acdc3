/*
 * Checks that the browser band turns a page selection into an XML note, through either the band's
 * button or the context menu handler. Each test opens a BrowserForm on a generated page and
 * selects text. When a picture is in play, it is served by LocalHttp. The test then reads the note
 * back: its RTF contents, its plain text, and the uuencoded logo, which is decoded and compared
 * with the served picture. In the 32-bit browser, the started notes program is followed through
 * captured standard output. In the 64-bit browser, the test looks for the single new XML file in
 * the notes folders.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using BrowserStandIn;
using TORRADOR.GARVARO.Util;
using Xunit;

/// <summary>
/// Making a note from the page: the band's button and the browser's context menu, through the
/// browser stand-in, a picture served on this machine and the notes stand-in.
/// </summary>
public class NoteTests
{
    /// <summary>
    /// The script holds an img tag (decoy.png) inside a string, so it is not a picture of the page
    /// itself. A null pictureSrc builds the page with no img element outside that script.
    /// </summary>
    private static string BirdsPage(string pictureSrc)
    {
        return "<html><head><title>Birds</title><script>var owl = '<img src=\"decoy.png\">';</script></head><body>"
            + "<p>Look at <a href=\"http://127.0.0.1/owl.html\">the owl</a> here.</p>"
            + (pictureSrc == null ? "" : "<p><img src=\"" + pictureSrc + "\"></p>")
            + "<p>End.</p></body></html>";
    }

    /// <summary>Clicks the band's button and returns the note the notes program was started with.</summary>
    private static XmlDocument ClickButton(BrowserForm form, out string shown)
    {
        // The notes program is started and prints on its own, so the capture waits until
        // "Picture:" shows up before the output is read.
        shown = Stdout.Capture(() => Browser.BandButton(form).PerformClick(), "Picture:");
        // Takes the text after the 6-character "Note: " prefix. Trim also drops a trailing
        // carriage return. First throws if no such line was printed.
        string path = shown.Split('\n').First(l => l.StartsWith("Note: ")).Substring(6).Trim();
        XmlDocument note = new XmlDocument();
        note.Load(path);
        return note;
    }

    /// <summary>
    /// Returns null when the note has no bobdata node. Otherwise it uudecodes the node's text,
    /// checks that the decoded byte count equals the id/length node, and loads an Image from the
    /// bytes.
    /// </summary>
    private static Image Logo(XmlDocument note)
    {
        XmlNode bob = note.SelectSingleNode("//logo/image/bob/bobdata");
        if (bob == null)
            return null;
        byte[] data = null;
        uint length = 0;
        Assert.True(uucode.uudecode(Encoding.ASCII.GetBytes(bob.InnerText), ref data, ref length));
        Assert.Equal(note.SelectSingleNode("//logo/image/bob/id/length").InnerText, length.ToString());
        return Image.FromStream(new MemoryStream(data));
    }

    [Fact]
    public void ButtonMakesTheNoteAndStartsTheNotesProgram()
    {
        using (LocalHttp http = new LocalHttp())
        using (BrowserForm form = Browser.Open(BirdsPage(http.Url + "owl.png"), "http://127.0.0.1/birds.html"))
        {
            // The selection runs from "Look" through the "[picture]" marker in the shown text, so
            // it covers both the link and the picture.
            Browser.Select(form, "Look", "[picture]");
            string shown;
            XmlDocument note = ClickButton(form, out shown);

            // The contents start with the title and the page address, each padded with spaces,
            // before the RTF. The link is kept only as a field result, with no HYPERLINK
            // instruction.
            string contents = note.SelectSingleNode("//inner/rtf/contents").InnerText;
            Assert.Contains(" Birds ", contents);
            Assert.Contains(" http://127.0.0.1/birds.html ", contents);
            Assert.Contains("{\\rtf1", contents);
            Assert.Contains("{\\field{\\fldrslt the owl}}", contents);
            Assert.DoesNotContain("HYPERLINK", contents);
            // The plaintext node joins title, address and RTF with CRLF line breaks.
            Assert.Contains(" Birds \r\n http://127.0.0.1/birds.html \r\n {\\rtf1", note.SelectSingleNode("/note/plaintext").InnerText);

            // The picture went through uuencode into the note and comes back as served.
            Pictures.AssertSame(http.Picture, Logo(note));
            // 40x30 is the size of LocalHttp.Picture, so this line confirms the served picture was
            // fetched.
            Assert.Contains("Picture: 40x30", shown);
            Assert.Contains("Contents:  Birds", shown);
        }
    }

    [Fact]
    public void NoteWithoutSelectionOrPictureHasNoLogo()
    {
        using (BrowserForm form = Browser.Open(BirdsPage(null), "http://127.0.0.1/birds.html"))
        {
            string shown;
            // Even with no selection, a note is made and still carries the page title.
            XmlDocument note = ClickButton(form, out shown);
            Assert.Contains(" Birds ", note.SelectSingleNode("//contents").InnerText);
            Assert.Null(Logo(note));

            // "Look" to "End." covers the link but no picture, so the note has RTF for the link
            // and no logo.
            Browser.Select(form, "Look", "End.");
            note = ClickButton(form, out shown);
            Assert.Contains("{\\field{\\fldrslt the owl}}", note.SelectSingleNode("//contents").InnerText);
            Assert.Null(Logo(note));
            Assert.Contains("Picture: none", shown);
        }
    }

    [Fact]
    public void ContextMenuIn32BitBrowserMakesTheNote()
    {
        using (LocalHttp http = new LocalHttp())
        using (BrowserForm form = Browser.Open(BirdsPage(http.Url + "owl.png"), "http://127.0.0.1/birds.html"))
        {
            Browser.Select(form, "the owl", "[picture]");
            // The form is opened without the 64-bit flag, so the handler starts the notes program
            // and its printed output is what gets checked.
            string shown = Stdout.Capture(() => form.OnNoteMenuItem(null, EventArgs.Empty), "Picture:");
            Assert.Contains("Picture: 40x30", shown);
            Assert.Contains(" http://127.0.0.1/birds.html ", shown);
        }
    }

    [Fact]
    public void ContextMenuIn64BitBrowserSavesTheNote()
    {
        using (LocalHttp http = new LocalHttp())
        using (BrowserForm form = Browser.Open(BirdsPage(http.Url + "owl.png"), "http://127.0.0.1/birds.html", true))
        {
            Browser.Select(form, "the owl", "[picture]");
            // The listing is taken before the handler runs, so NewNote can pick out the single
            // file that appeared; Single throws on zero or several.
            var before = Browser.Notes();
            form.OnNoteMenuItem(null, EventArgs.Empty);
            XmlDocument note = new XmlDocument();
            note.Load(Browser.NewNote(before));
            Assert.Contains(" Birds ", note.SelectSingleNode("//contents").InnerText);
            Pictures.AssertSame(http.Picture, Logo(note));
        }
    }

    /// <summary>
    /// With nothing selected the clipboard keeps what it holds: here HTML whose source address is
    /// not followed by a doctype line, as some browsers copy it.
    /// </summary>
    [Fact]
    public void ContextMenuTakesThePictureOfHtmlWithoutDoctype()
    {
        using (LocalHttp http = new LocalHttp())
        using (BrowserForm form = Browser.Open(BirdsPage(null), "http://127.0.0.1/birds.html", true))
        {
            // The HTML has its SourceURL line followed directly by the html tag. Its relative src
            // is resolved against the folder of birds/index.html, giving /birds/pics/owl.png.
            DataObject data = new DataObject();
            data.SetData("HTML Format", "Version:0.9\r\nSourceURL:" + http.Url + "birds/index.html\r\n<html><body>\r\n"
                + "<!--StartFragment--><img src=\"pics/owl.png\"><!--EndFragment-->\r\n</body></html>");
            // Passing true keeps the data on the clipboard after the process ends.
            Clipboard.SetDataObject(data, true);
            var before = Browser.Notes();
            form.OnNoteMenuItem(null, EventArgs.Empty);
            XmlDocument note = new XmlDocument();
            note.Load(Browser.NewNote(before));
            Pictures.AssertSame(http.Picture, Logo(note));
            Assert.Equal(new[] { "/birds/pics/owl.png" }, http.Requests.ToArray());
        }
    }

    /// <summary>
    /// The picture's address: an absolute one is cut after its extension, a relative one is
    /// taken from the page's folder in the clipboard's source address.
    /// </summary>
    [Theory]
    [InlineData("{0}pics/owl.png?size=big", "/pics/owl.png")]
    [InlineData("pics/owl.png", "/birds/pics/owl.png")]
    public void PictureAddressRules(string src, string requested)
    {
        // In the first case, {0} becomes the server's URL, giving an absolute address with a
        // query. Only /pics/owl.png is requested, without ?size=big. In the second, the relative
        // src is taken from the birds/ folder.
        using (LocalHttp http = new LocalHttp())
        using (BrowserForm form = Browser.Open(BirdsPage(string.Format(src, http.Url)), http.Url + "birds/index.html", true))
        {
            Browser.Select(form, "Look", "[picture]");
            var before = Browser.Notes();
            form.OnNoteMenuItem(null, EventArgs.Empty);
            // The result is ignored, but the call still asserts that exactly one new note was
            // saved.
            Browser.NewNote(before);
            Assert.Equal(new[] { requested }, http.Requests.ToArray());
        }
    }

    [Fact]
    public void ScriptTagsAreRemovedFromTheCopiedHtml()
    {
        using (BrowserForm form = Browser.Open(BirdsPage(null), "http://127.0.0.1/birds.html"))
        {
            // The single band is cast to the 64-bit band type to reach RemoveScriptTags. The
            // SCRIPT element is dropped with all its content, including the img inside its string,
            // and everything else stays as it was.
            ValraTo.WELSATRO64BitBandObject band = (ValraTo.WELSATRO64BitBandObject)form.Bands.Single();
            Assert.Equal("<P>A<IMG src=\"Owl.png\"></P>",
                band.RemoveScriptTags("<P>A<SCRIPT>var s = '<img src=\"x.png\">';</SCRIPT><IMG src=\"Owl.png\"></P>"));
            Assert.Equal("<P>No Script</P>", band.RemoveScriptTags("<P>No Script</P>"));
        }
    }
}
