using Utils.UI.Bind;

namespace ZWaveZniffer.Interfaces
{
  /// <summary>
  /// Inteface IColumn
  /// </summary>
  public interface IColumn
  {
    /// <summary>
    /// Gets or sets the caption.
    /// </summary>
    /// <value>The caption.</value>
    string Caption { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether this instance is visible.
    /// </summary>
    /// <value><c>true</c> if this instance is visible; otherwise, <c>false</c>.</value>
    bool IsVisible { get; set; }
    /// <summary>
    /// Gets or sets the width.
    /// </summary>
    /// <value>The width.</value>
    double Width { get; set; }
  }
}
