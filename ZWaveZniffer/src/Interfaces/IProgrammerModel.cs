/*
 * Describes flash programming over an ITransportClient; ProgramFlash reports its outcome as an
 * ExitCodes value, while progress, confirmations and dialogs go through delegates the caller
 * assigns.
 */
namespace ZWaveZniffer.Interfaces
{
  using System;
  using Enums;
  using ZWave.Layers;
  using Utils.UI.Interfaces;
  using Utils.UI.Enums;
  using Utils.UI;

  public interface IProgrammerModel
  {

    bool IsDebuging { get; set; }

    bool IsDebugEnabled { get; }

    IDebugModel DebugModel { get; }

    ILogService LogService { get; set; }

    ExitCodes ProgramFlash(ITransportClient transportClient);

    /// <summary>
    /// Takes the same text, current and total values as AnnounceProgress.
    /// </summary>
    Action<string, int, int> ProgressCallback { get; set; }

    Func<string, LogLevels, LogIndents, LogIndents, bool> ConfirmationCallback { get; set; }

    void AnnounceProgress(string text, int current, int total);

    Func<object, DialogSettings, bool> ShowDialog { get; set; }

  }
}
