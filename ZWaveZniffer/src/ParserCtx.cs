namespace ZWaveZniffer
{
    /// <summary>
    /// State of a byte-at-a-time frame parser. It is a value type: the parsers return a changed
    /// copy and the caller stores it back, one context per session and format.
    /// </summary>
    public struct ParserCtx
    {
        public ParserStates State { get; set; }

        /// <summary>
        /// The parser's own receive sub-state, kept as a byte so that each parser can use its own
        /// enum.
        /// </summary>
        public byte Value { get; set; }

        /// <summary>
        /// Count of bytes of the current frame in the caller's buffer; the caller advances it after
        /// storing each byte.
        /// </summary>
        public int CurrentIndex { get; set; }

        /// <summary>
        /// Buffer index at which the current frame completes.
        /// </summary>
        public int DataLength { get; set; }

        /// <summary>
        /// Count of bytes buffered before a new start byte, valid while State is StartedHasRemnant.
        /// </summary>
        public int RemnantIndex { get; set; }

        /// <summary>
        /// Count of data frames completed with this context.
        /// </summary>
        public int FrameCount { get; set; }
    }
}
