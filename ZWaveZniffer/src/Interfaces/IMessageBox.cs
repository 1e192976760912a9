namespace ZWaveZniffer.Interfaces
{
  /// <summary>
  /// Interface IMessageBox
  /// </summary>
  public interface IMessageBox
  {
    /// <summary>
    /// When true, the message box offers a cancel choice.
    /// </summary>
    bool HasCancel { get; set; }
  }
}
