namespace ZWaveZniffer.Interfaces
{
  /// <summary>
  /// Loads stored keys from a file-system path and reports no result.
  /// </summary>
  public interface IStoredKeysLoader
  {
    /// <summary>
    /// Loads the keys.
    /// </summary>
    /// <param name="path">The path.</param>
    void LoadKeys(string path);
  }
}
