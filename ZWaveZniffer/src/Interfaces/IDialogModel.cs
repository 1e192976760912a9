using System;

namespace ZWaveZniffer.Interfaces
{
  /// <summary>
  /// Interface IDialogModel
  /// </summary>
  public interface IDialogModel
  {
    /// <summary>
    /// Gets or sets the close.
    /// </summary>
    /// <value>The close.</value>
    Action Close { get; set; }
  }
}
