namespace ZWaveZniffer.Enums
{
  /// <summary>
  /// Enum HighlightFrameMode
  /// </summary>
  public enum HighlightFrameModes
  {
    /// <summary>
    /// The clear
    /// </summary>
    Clear,
    /// <summary>
    /// The source
    /// </summary>
    Source,
    /// <summary>
    /// The destination
    /// </summary>
    Destination,
    /// <summary>
    /// The source destination
    /// </summary>
    SourceDestination,
    /// <summary>
    /// The command class
    /// </summary>
    CommandClass,
    /// <summary>
    /// The command
    /// </summary>
    Command,
    /// <summary>
    /// The span thread
    /// </summary>
    SpanThread
  }
}
