// Stand-in for the browser's SHDocVw interop assembly (the browser is the host and is not on
// these machines): only the members the band calls, filled in by the browser stand-in.
namespace SHDocVw
{
    /// <summary>
    /// The browser as the band sees it.
    /// </summary>
    public interface WebBrowser
    {
        object Document { get; }
        string LocationURL { get; }
        string Name { get; }
    }

    public class WebBrowserClass : WebBrowser
    {
        public object Document { get; set; }
        public string LocationURL { get; set; }
        public string Name { get; set; }
    }
}
