namespace HarvesterBrowser
{
    /// <summary>
    /// State of a browser's download, reported through ConnectionStateChanged. The finished
    /// states, and only they, are Downloaded or later.
    /// </summary>
    public enum BrowserState
    {
        Unknown,
        Created,
        Download,
        Loading,
        Loaded,
        Interactive,
        Complete,
        Downloaded,
        Timeout,
        Error
    }
}
