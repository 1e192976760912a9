using System;

namespace ZWaveZniffer.Enums
{
  /// <summary>
  /// Enum NotifyZnifferProperty
  /// </summary>
  [Flags]
  public enum NotifyZnifferProperty
  {
    /// <summary>
    /// The none
    /// </summary>
    None = 0,
    /// <summary>
    /// The command succeeded
    /// </summary>
    CommandSucceeded = 2,
    /// <summary>
    /// The trace frame
    /// </summary>
    TraceFrame = 4,
    /// <summary>
    /// The trace frame count
    /// </summary>
    TraceFrameCount = 8,
    /// <summary>
    /// The toggle zniffer
    /// </summary>
    ToggleZniffer = 16
  }
}
