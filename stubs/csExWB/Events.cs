// Stands in for csExWB (the embedded Internet Explorer control, not served by a registry): the ready
// states, event args and delegates that HarvesterBrowser's BrowserIE uses.
using System;

namespace IfacesEnumsStructsClasses
{
    /// <summary>
    /// Ready state of the document, in loading order.
    /// </summary>
    public enum tagREADYSTATE
    {
        READYSTATE_UNINITIALIZED = 0,
        READYSTATE_LOADING = 1,
        READYSTATE_LOADED = 2,
        READYSTATE_INTERACTIVE = 3,
        READYSTATE_COMPLETE = 4
    }
}

namespace csExWB
{
    public class ProgressChangeEventArgs : EventArgs
    {
        public Int32 progress, progressmax;

        public ProgressChangeEventArgs(Int32 progress, Int32 progressmax)
        {
            this.progress = progress;
            this.progressmax = progressmax;
        }
    }

    public class DocumentCompleteEventArgs : EventArgs
    {
        public String url;

        public DocumentCompleteEventArgs(String url)
        {
            this.url = url;
        }
    }

    public class NavigateErrorEventArgs : EventArgs
    {
    }

    public class SecurityProblemEventArgs : EventArgs
    {
        public Boolean handled;
        public Int32 retvalue;
    }

    public class EvaluateNewWindowEventArgs : EventArgs
    {
        public Boolean Cancel;
    }

    public class FileDownloadEventArgs : EventArgs
    {
        public Boolean Cancel;
    }

    public class DocHostShowUIShowMessageEventArgs : EventArgs
    {
        public Boolean handled;
    }

    public class ProtocolHandlerOnResponseEventArgs : EventArgs
    {
        public String m_RedirectedUrl;
    }

    public delegate void ProgressChangeEventHandler(Object sender, ProgressChangeEventArgs e);
    public delegate void DocumentCompleteEventHandler(Object sender, DocumentCompleteEventArgs e);
    public delegate void NavigateErrorEventHandler(Object sender, NavigateErrorEventArgs e);
    public delegate void SecurityProblemEventHandler(Object sender, SecurityProblemEventArgs e);
    public delegate void EvaluateNewWindowEventHandler(Object sender, EvaluateNewWindowEventArgs e);
    public delegate void FileDownloadEventHandler(Object sender, FileDownloadEventArgs e);
    public delegate void DocHostShowUIShowMessageEventHandler(Object sender, DocHostShowUIShowMessageEventArgs e);
    public delegate void ProtocolHandlerOnResponseEventHandler(Object sender, ProtocolHandlerOnResponseEventArgs e);
}
