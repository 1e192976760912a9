namespace ZWaveZniffer.Interfaces
{
  /// <summary>
  /// Dialog model for one key entered as raw bytes, optionally temporary.
  /// </summary>
  public interface IEnterKeyModel
  {
    /// <summary>
    /// Key byte[]
    /// </summary>
    /// <value>The enter key value.</value>
    byte[] KeyValue { get; set; }
    /// <value><c>true</c> if this key instance is temporary; otherwise, <c>false</c>.</value>
    bool IsTempKey { get; set; }
  }
}
