/*
 * Holds debug settings reached through IProgrammerModel.DebugModel; each member is a plain
 * read-write value with no behaviour of its own.
 */
namespace ZWaveZniffer.Interfaces
{
  /// <summary>
  /// Interface IDebugModel
  /// </summary>
  public interface IDebugModel
  {
    bool FirmwareUpdateStressTestStopOnError { get; set; }
    byte[] WriteFlashSectorCommandStopOnBadResponseInSectorsBigEndian { get; set; }

    bool DebugDisabled { get; set; }
  }
}
