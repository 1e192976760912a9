namespace ZWaveZniffer.Interfaces
{
  /// <summary>
  /// Dialog model holding the target line as an int.
  /// </summary>
  public interface IGoToLineModel
  {
    /// <value>The go to value.</value>
    int GoToValue { get; set; }
  }
}
