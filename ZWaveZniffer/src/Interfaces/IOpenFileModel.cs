namespace ZWaveZniffer.Interfaces
{
  /// <summary>
  /// Dialog model returning the chosen file name and a file-type filter.
  /// </summary>
  public interface IOpenFileModel
  {
    /// <summary>
    /// Gets or sets the name of the file.
    /// </summary>
    /// <value>The name of the file.</value>
    string FileName { get; set; }
    /// <summary>
    /// Gets or sets the filter.
    /// </summary>
    /// <value>The filter.</value>
    string Filter { get; set; }
  }
}
