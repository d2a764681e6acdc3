// Stand-in for the browser's mshtml interop assembly (the browser is the host and is not on
// these machines): only the members the band calls. The browser stand-in implements the
// document, its selection and frames.
namespace mshtml
{
    public interface IHTMLTxtRange
    {
        string htmlText { get; }
    }

    public interface IHTMLSelectionObject
    {
        /// <summary>"None" when nothing is selected, else "Text".</summary>
        string type { get; }
        object createRange();
    }

    public interface IHTMLFramesCollection2
    {
        int length { get; }
        /// <summary>The frame's window (IHTMLWindow2) at an index.</summary>
        object item(ref object pvarIndex);
    }

    public interface IHTMLDocument2
    {
        string title { get; }
        string url { get; }
        IHTMLSelectionObject selection { get; }
        IHTMLFramesCollection2 frames { get; }
        bool execCommand(string cmdID, bool showUI, object value);
    }

    public interface DispHTMLDocument
    {
        string title { get; }
        string url { get; }
        IHTMLSelectionObject selection { get; }
        IHTMLFramesCollection2 frames { get; }
        bool execCommand(string cmdID, bool showUI, object value);
    }

    public interface HTMLDocument : DispHTMLDocument
    {
    }

    public interface IHTMLWindow2
    {
        IHTMLDocument2 document { get; }
    }

    /// <summary>
    /// A page's window, as the browser hands it to a context-menu entry.
    /// </summary>
    public class HTMLWindow2Class : IHTMLWindow2
    {
        public HTMLWindow2Class(IHTMLDocument2 doc)
        {
            document = doc;
        }

        public IHTMLDocument2 document { get; private set; }

        public IHTMLDocument2 IHTMLWindow2_get_document()
        {
            return document;
        }
    }
}
