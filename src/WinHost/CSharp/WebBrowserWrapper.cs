/*
 * Wraps a WPF WebBrowser and exposes its loaded MSHTML document through properties and commands
 * that tolerate a missing document. The constructor hooks LoadCompleted, which stores the document
 * in m_DOM and raises TitleChanged. Every DOM member reads that field and returns an empty string
 * or false, or does nothing, until a load has completed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.IO;
using mshtml;

namespace WinHost.CSharp
{
    public class TitleChangedEventArgs : EventArgs {
        public TitleChangedEventArgs() { }
        public string NewTitle { get; set; }
    }

    public sealed class WebBrowserWrapper : IDisposable
    {
        private WebBrowser m_WB;

        public event EventHandler<TitleChangedEventArgs> TitleChanged;

        public WebBrowser BrowserControl {
            get {
                return m_WB;
            }
            set {
                // The wrapper owns the control, so the one being replaced is disposed before the
                // new one is stored.
                if (m_WB != null) m_WB.Dispose();
                m_WB = value;
            }
        }

        public WebBrowserWrapper()
        {
            BrowserControl = new WebBrowser();
            LoadCompletedEventHandler loadCompleteHandler = (s, e) => {
                // Every completed load, the first and each later navigation, takes the new
                // document and raises TitleChanged.
                m_DOM = (HTMLDocument)(BrowserControl.Document);
                // The event is raised only when the cast produced a document and at least one
                // handler is subscribed.
                if (null != m_DOM && null != TitleChanged) {
                    TitleChanged(this, new TitleChangedEventArgs() {
                        NewTitle = m_DOM.title
                    });
                }
            };
            BrowserControl.LoadCompleted += loadCompleteHandler;
        }

        // --- --- --- DOM STATE --- --- ---

        HTMLDocument m_DOM;

        public bool HasDOM {
            get { return m_DOM != null; }
        }

        public bool HasBody {
            get { return m_DOM?.body != null; }
        }

        public string DOM_Title {
            get { return m_DOM?.title ?? ""; }
        }

        public string DOM_Address {
            get { return m_DOM?.url ?? ""; }
        }

        public string DOM_InnerHTML {
            get { return m_DOM?.body?.innerHTML ?? ""; }
        }

        // --- --- --- DOM COMMANDS --- --- ---
        public void DOM_doSaveAs()
        {
            if (m_DOM != null) {
                string fileName;
                try {
                    // The last path segment becomes the suggested name; for example, an
                    // AbsolutePath of /docs/page.html gives page.html.
                    Uri uri = new Uri(m_DOM.url);
                    fileName = Path.GetFileName(uri.AbsolutePath);
                }
                catch (NullReferenceException) {
                    fileName = "";
                }
                catch (ArgumentException) {
                    fileName = "";
                }
                catch (UriFormatException) {
                    fileName = "";
                }
                // With showUI true, the document opens its save dialog, offering fileName as the
                // suggested name.
                m_DOM.execCommand("SaveAs", true, fileName);
            }
        }

        public bool DOM_queryCommandEnabled(string cmdID)
        {
            if (m_DOM == null) return false;
            // Reports false when no document has loaded, instead of throwing.
            return m_DOM.queryCommandEnabled(cmdID);
        }

        public void DOM_execCommand(string cmdID, bool showUI, object value)
        {
            if (m_DOM != null) {
                m_DOM.execCommand(cmdID, showUI, value);
            }
        }

        // --- --- --- INTERFACE METHODS --- --- ---

        public void Dispose()
        {
            // Setting the field to null makes a second Dispose call do nothing.
            if (m_WB != null) {
                m_WB.Dispose();
                m_WB = null;
            }
        }
    }
}
