// Stand-in for mshtml, the Windows HTML DOM interop assembly, which no package registry serves.
// It declares only the members WebBrowserWrapper uses; on Windows the real interop assembly
// replaces this file.
namespace mshtml
{
    public interface HTMLDocument
    {
        string title { get; }

        string url { get; }

        IHTMLElement body { get; }

        bool execCommand(string cmdID, bool showUI, object value);

        bool queryCommandEnabled(string cmdID);
    }

    public interface IHTMLElement
    {
        string innerHTML { get; }
    }
}
