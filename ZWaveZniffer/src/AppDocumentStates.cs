namespace ZWaveZniffer
{
    /// <summary>
    /// Capture state of a document. Stopped is the default, so a new or file document is not
    /// taken for a running capture.
    /// </summary>
    public enum AppDocumentStates
    {
        Stopped,
        Started,
        Paused
    }
}
