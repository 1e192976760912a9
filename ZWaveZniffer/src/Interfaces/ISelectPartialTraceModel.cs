using Utils.UI.Bind;
using Utils;
using System.IO;

namespace ZWaveZniffer.Interfaces
{
  /// <summary>
  /// Interface ISelectPartialTraceModel
  /// </summary>
  public interface ISelectPartialTraceModel
  {
    /// <summary>
    /// Trace file being cut. Range then holds its start and end bounds as longs.
    /// </summary>
    FileInfo FileInfo { get; set; }
    /// <summary>
    /// Gets or sets the range.
    /// </summary>
    /// <value>The range.</value>
    Pair<long, long> Range { get; set; }
    double PaddingPart { get; set; }

    /// <summary>
    /// Prepares the start.
    /// </summary>
    void PrepareFrom();
    /// <summary>
    /// Prepares the end.
    /// </summary>
    void PrepareTo();

  }
}
