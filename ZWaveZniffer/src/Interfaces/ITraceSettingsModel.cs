using Utils.UI.Bind;
namespace ZWaveZniffer.Interfaces
{
  /// <summary>
  /// Display settings for a trace grid: view toggles plus one Column property per grid field.
  /// </summary>
  public interface ITraceSettingsModel
  {
    /// <summary>
    /// Gets or sets a value indicating whether [show grid lines].
    /// </summary>
    /// <value><c>true</c> if [show grid lines]; otherwise, <c>false</c>.</value>
    bool IsShowGridLines { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether this instance is all API types.
    /// </summary>
    /// <value><c>true</c> if this instance is all API types; otherwise, <c>false</c>.</value>
    bool IsAllApiTypes { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether this instance is display network load.
    /// </summary>
    /// <value><c>true</c> if this instance is display network load; otherwise, <c>false</c>.</value>
    bool IsDisplayNetworkLoad { get; set; }
    /// <summary>
    /// Switches colouring on or off for this trace view.
    /// </summary>
    bool IsColorize { get; set; }

    /// <summary>
    /// Gets or sets the line column.
    /// </summary>
    /// <value>The line column.</value>
    Column LineColumn { get; set; }
    /// <summary>
    /// Gets or sets the date column.
    /// </summary>
    /// <value>The date column.</value>
    Column DateColumn { get; set; }
    /// <summary>
    /// Gets or sets the time column.
    /// </summary>
    /// <value>The time column.</value>
    Column TimeColumn { get; set; }
    /// <summary>
    /// Gets or sets the speed column.
    /// </summary>
    /// <value>The speed column.</value>
    Column SpeedColumn { get; set; }
    /// <summary>
    /// Gets or sets the RSSI column.
    /// </summary>
    /// <value>The RSSI column.</value>
    Column RssiColumn { get; set; }
    /// <summary>
    /// Gets or sets the ch column.
    /// </summary>
    /// <value>The ch column.</value>
    Column ChColumn { get; set; }
    /// <summary>
    /// Gets or sets the delta column.
    /// </summary>
    /// <value>The delta column.</value>
    Column DeltaColumn { get; set; }
    /// <summary>
    /// Gets or sets the source column.
    /// </summary>
    /// <value>The source column.</value>
    Column SrcColumn { get; set; }
    /// <summary>
    /// Gets or sets the destination column.
    /// </summary>
    /// <value>The destination column.</value>
    Column DstColumn { get; set; }
    /// <summary>
    /// Gets or sets the home column.
    /// </summary>
    /// <value>The home column.</value>
    Column HomeColumn { get; set; }
    /// <summary>
    /// Gets or sets the data column.
    /// </summary>
    /// <value>The data column.</value>
    Column DataColumn { get; set; }
    /// <summary>
    /// Gets or sets the application column.
    /// </summary>
    /// <value>The application column.</value>
    Column ApplicationColumn { get; set; }
    /// <summary>
    /// Gets or sets the hex data column.
    /// </summary>
    /// <value>The hex data column.</value>
    Column HexDataColumn { get; set; }
  }
}
