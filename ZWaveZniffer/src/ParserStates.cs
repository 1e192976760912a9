namespace ZWaveZniffer
{
    /// <summary>
    /// Result of the last byte fed to a frame parser. Completed and Incompleted hold for one call
    /// only; the next call starts from None again.
    /// </summary>
    public enum ParserStates
    {
        None,
        Started,
        /// <summary>
        /// A start byte arrived while unframed bytes were buffered; ParserCtx.RemnantIndex tells
        /// how many.
        /// </summary>
        StartedHasRemnant,
        Completed,
        Incompleted
    }
}
