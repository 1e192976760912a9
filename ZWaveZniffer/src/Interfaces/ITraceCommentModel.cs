/*
 * Holds a single read-write Text string and no other state.
 */
namespace ZWaveZniffer.Interfaces
{
  public interface ITraceCommentModel
  {
    /// <value>The text.</value>
    string Text { get; set; }
  }
}
