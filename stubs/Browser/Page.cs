// Part of the browser stand-in: the page's text as shown, and its document as the band sees
// it through the mshtml stand-in (title, address, selection, frames and the copy command).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using mshtml;

namespace BrowserStandIn
{
    /// <summary>
    /// One run of the page: its text as shown, the link it lies in, and for a picture or line
    /// break the tag it stands for.
    /// </summary>
    public class PagePiece
    {
        public string Text;
        public string Link;
        public string Tag;
    }

    public class Page
    {
        public string Title = "";
        public List<PagePiece> Pieces = new List<PagePiece>();
        public List<string> FrameSources = new List<string>();

        public string Text
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (PagePiece p in Pieces)
                    sb.Append(p.Text);
                return sb.ToString();
            }
        }

        private static readonly Regex s_token = new Regex(@"<!--.*?-->|<(/?)([a-zA-Z][a-zA-Z0-9]*)([^>]*)>|[^<]+", RegexOptions.Singleline);
        private static readonly HashSet<string> s_hidden = new HashSet<string> { "head", "title", "script", "style" };
        private static readonly HashSet<string> s_blocks = new HashSet<string> { "p", "div", "li", "tr", "h1", "h2", "h3", "h4", "h5", "h6", "table" };

        public static Page Parse(string html)
        {
            Page page = new Page();
            Match title = Regex.Match(html, @"<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (title.Success)
                page.Title = WebUtility.HtmlDecode(title.Groups[1].Value).Trim();

            string link = null;
            string hiddenUntil = null;
            foreach (Match m in s_token.Matches(html))
            {
                string name = m.Groups[2].Value.ToLowerInvariant();
                bool closing = m.Groups[1].Value == "/";
                if (hiddenUntil != null)
                {
                    if (closing && name == hiddenUntil)
                        hiddenUntil = null;
                }
                else if (!m.Groups[2].Success)
                {
                    if (!m.Value.StartsWith("<!--"))
                        page.AddText(m.Value, link);
                }
                else if (!closing && s_hidden.Contains(name))
                    hiddenUntil = name;
                else if (name == "a")
                    link = closing ? null : Attribute(m.Groups[3].Value, "href");
                else if (name == "img")
                    page.Pieces.Add(new PagePiece { Text = "[" + (Attribute(m.Groups[3].Value, "alt") ?? "picture") + "]", Tag = m.Value });
                else if (name == "br" || (closing && s_blocks.Contains(name)))
                    page.Pieces.Add(new PagePiece { Text = Environment.NewLine, Tag = "<br>" });
                else if (!closing && (name == "frame" || name == "iframe"))
                    page.FrameSources.Add(Attribute(m.Groups[3].Value, "src"));
            }
            return page;
        }

        private void AddText(string raw, string link)
        {
            // White space runs show as one space, and none at the start of a line.
            string text = Regex.Replace(WebUtility.HtmlDecode(raw), @"\s+", " ");
            string shown = Text;
            if (text == " " && (shown.Length == 0 || shown.EndsWith(" ") || shown.EndsWith(Environment.NewLine)))
                return;
            Pieces.Add(new PagePiece { Text = text, Link = link });
        }

        private static string Attribute(string attributes, string name)
        {
            Match m = Regex.Match(attributes, @"\b" + name + @"\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))", RegexOptions.IgnoreCase);
            if (!m.Success)
                return null;
            return WebUtility.HtmlDecode(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value);
        }

        /// <summary>
        /// The pieces under the shown text from start on for length characters, the first and
        /// last cut to it.
        /// </summary>
        public List<PagePiece> Cut(int start, int length)
        {
            List<PagePiece> cut = new List<PagePiece>();
            int pos = 0;
            foreach (PagePiece p in Pieces)
            {
                int from = Math.Max(start, pos);
                int to = Math.Min(start + length, pos + p.Text.Length);
                if (from < to)
                    cut.Add(p.Tag != null ? p : new PagePiece { Text = p.Text.Substring(from - pos, to - from), Link = p.Link });
                pos += p.Text.Length;
            }
            return cut;
        }

        public static string ToHtml(List<PagePiece> pieces)
        {
            StringBuilder sb = new StringBuilder();
            foreach (PagePiece p in pieces)
            {
                if (p.Tag != null)
                    sb.Append(p.Tag);
                else if (p.Link != null)
                    sb.Append("<a href=\"" + WebUtility.HtmlEncode(p.Link) + "\">" + WebUtility.HtmlEncode(p.Text) + "</a>");
                else
                    sb.Append(WebUtility.HtmlEncode(p.Text));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Rich text of the pieces: links as HYPERLINK fields, line breaks as paragraphs;
        /// pictures are left out.
        /// </summary>
        public static string ToRtf(List<PagePiece> pieces)
        {
            StringBuilder sb = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Arial;}}\f0 ");
            foreach (PagePiece p in pieces)
            {
                if (p.Tag == "<br>")
                    sb.Append(@"\par ");
                else if (p.Tag != null)
                    continue;
                else if (p.Link != null)
                    sb.Append(@"{\field{\*\fldinst HYPERLINK """ + RtfText(p.Link) + @"""}{\fldrslt " + RtfText(p.Text) + "}}");
                else
                    sb.Append(RtfText(p.Text));
            }
            return sb.Append("}").ToString();
        }

        private static string RtfText(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
            {
                if (c == '\\' || c == '{' || c == '}')
                    sb.Append('\\').Append(c);
                else if (c > 127)
                    sb.Append(@"\u" + (short)c + "?");
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        public static string ToText(List<PagePiece> pieces)
        {
            StringBuilder sb = new StringBuilder();
            foreach (PagePiece p in pieces)
            {
                if (p.Tag == null || p.Tag == "<br>")
                    sb.Append(p.Text);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The clipboard's HTML layout: its header with the byte offsets and the page's address,
        /// then the fragment inside a whole page.
        /// </summary>
        public static string ClipboardHtml(string fragment, string sourceUrl)
        {
            const string header = "Version:0.9\r\nStartHTML:{0:D10}\r\nEndHTML:{1:D10}\r\nStartFragment:{2:D10}\r\nEndFragment:{3:D10}\r\nSourceURL:{4}\r\n";
            const string before = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">\r\n<HTML><BODY>\r\n<!--StartFragment-->";
            const string after = "<!--EndFragment-->\r\n</BODY>\r\n</HTML>";
            int startHtml = Encoding.UTF8.GetByteCount(string.Format(header, 0, 0, 0, 0, sourceUrl));
            int startFragment = startHtml + Encoding.UTF8.GetByteCount(before);
            int endFragment = startFragment + Encoding.UTF8.GetByteCount(fragment);
            int endHtml = endFragment + Encoding.UTF8.GetByteCount(after);
            return string.Format(header, startHtml, endHtml, startFragment, endFragment, sourceUrl) + before + fragment + after;
        }
    }

    /// <summary>
    /// The page's document. Its selection is what the user selected in the page's view; a frame's
    /// document has no view of its own here, so nothing is selected in it.
    /// </summary>
    public class PageDocument : HTMLDocument, IHTMLDocument2
    {
        private readonly Page m_page;
        private readonly TextBoxBase m_view;
        private readonly PageFrames m_frames = new PageFrames();

        public PageDocument(string path, string address, TextBoxBase view, bool bLoadFrames)
        {
            m_page = Page.Parse(File.ReadAllText(path));
            m_view = view;
            url = address;
            if (view != null)
                view.Text = m_page.Text;
            foreach (string src in m_page.FrameSources)
            {
                string framePath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), src ?? "");
                if (bLoadFrames && File.Exists(framePath))
                    m_frames.Windows.Add(new HTMLWindow2Class(new PageDocument(framePath, new Uri(new Uri(address), src).AbsoluteUri, null, false)));
            }
        }

        /// <summary>
        /// The browser's document title can also be set, but here it can only be read. It is the
        /// first title element's text, decoded and trimmed, or empty when the page has none.
        /// </summary>
        public string title { get { return m_page.Title; } }
        public string url { get; private set; }
        public IHTMLSelectionObject selection { get { return new PageSelection(Selected()); } }
        public IHTMLFramesCollection2 frames { get { return m_frames; } }

        /// <summary>
        /// "copy" puts the selection on the clipboard as HTML, rich text and plain text; with
        /// nothing selected nothing is copied. Other commands are not offered.
        /// </summary>
        public bool execCommand(string cmdID, bool showUI, object value)
        {
            if (!string.Equals(cmdID, "copy", StringComparison.OrdinalIgnoreCase))
                return false;
            List<PagePiece> cut = Selected();
            if (cut.Count > 0)
            {
                DataObject data = new DataObject();
                data.SetData("HTML Format", Page.ClipboardHtml(Page.ToHtml(cut), url));
                data.SetData(DataFormats.Rtf, Page.ToRtf(cut));
                data.SetData(DataFormats.UnicodeText, Page.ToText(cut));
                Clipboard.SetDataObject(data, true);
            }
            return true;
        }

        private List<PagePiece> Selected()
        {
            if (m_view == null)
                return new List<PagePiece>();
            // The selected text's own length: Mono's SelectionLength counts each line break twice.
            return m_page.Cut(m_view.SelectionStart, m_view.SelectedText.Length);
        }
    }

    public class PageSelection : IHTMLSelectionObject
    {
        private readonly List<PagePiece> m_cut;

        public PageSelection(List<PagePiece> cut)
        {
            m_cut = cut;
        }

        /// <summary>
        /// The browser's selection also reports "Control" when an element such as a picture is
        /// selected as a whole, but this stub only gives "Text" or "None", so a selection holding
        /// just a picture's placeholder still reads as "Text".
        /// </summary>
        public string type { get { return m_cut.Count > 0 ? "Text" : "None"; } }

        public object createRange()
        {
            return new PageRange { htmlText = Page.ToHtml(m_cut) };
        }
    }

    public class PageRange : IHTMLTxtRange
    {
        /// <summary>
        /// Unlike the browser's text range, whose htmlText is read-only and follows the document,
        /// this range has a public setter and holds the fixed string that createRange gave it.
        /// </summary>
        public string htmlText { get; set; }
    }

    public class PageFrames : IHTMLFramesCollection2
    {
        public List<HTMLWindow2Class> Windows = new List<HTMLWindow2Class>();

        public int length { get { return Windows.Count; } }

        /// <summary>
        /// The browser's frames collection takes either a frame's index or its name. This stub
        /// takes only a number: a name makes Convert.ToInt32 throw, and an index outside the list
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public object item(ref object pvarIndex)
        {
            return Windows[Convert.ToInt32(pvarIndex)];
        }
    }
}
