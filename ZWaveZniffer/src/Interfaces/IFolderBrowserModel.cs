namespace ZWaveZniffer.Interfaces
{
  /// <summary>
  /// Dialog model whose only result is the chosen folder path.
  /// </summary>
  public interface IFolderBrowserModel
  {
    /// <summary>
    /// Gets or sets the value of the folder.
    /// </summary>
    /// <value>The value of the folder.</value>
    string FolderPath { get; set; }
  }
}
