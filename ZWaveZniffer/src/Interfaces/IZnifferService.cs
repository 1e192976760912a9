using System;
using System.Collections.Generic;
using System.Threading;
using Utils;
using Utils.UI;
using ZWave.Xml.FrameHeader;
using ZWave.Xml.Application;
using ZWave.ZnifferApplication;
using ZWaveZniffer.Colors;

namespace ZWaveZniffer.Interfaces
{
  /// <summary>
  /// Interface IZnifferService
  /// </summary>
  public interface IZnifferService : IDisposable
  {
    /// <summary>
    /// Settable, so the service and its model can be wired after construction. InitializeCommands
    /// on the model takes this service.
    /// </summary>
    IZnifferModel ZnifferModel { get; set; }
    IStoredKeysLoader StoredKeysLoader { get; set; }

    /// <summary>
    /// Busy switch, matching SetBusy on the data source model.
    /// </summary>
    void SetBusy(bool isBusy);
    /// <summary>
    /// Gets or sets the security manager.
    /// </summary>
    /// <value>The security manager.</value>
    SecurityManager SecurityManager { get; set; }

    int PrevB { get; set; }
    int PrevF { get; set; }
    /// <summary>
    /// Dialog callback that takes a dialog model and its settings and returns a bool outcome.
    /// </summary>
    Func<object, DialogSettings, bool> ShowDialog { get; set; }
    /// <summary>
    /// Gets or sets the color settings.
    /// </summary>
    /// <value>The color settings.</value>
    ColorSettings ColorSettings { get; set; }
    /// <summary>
    /// Gets or sets the frame definition.
    /// </summary>
    /// <value>The frame definition.</value>
    FrameDefinition FrameDefinition { get; set; }
    /// <summary>
    /// Gets or sets the Zwave definition.
    /// </summary>
    /// <value>The z wave definition.</value>
    ZWaveDefinition ZWaveDefinition { get; set; }
    /// <summary>
    /// Gets or sets the innerZnifferFrames.
    /// </summary>
    /// <value>The innerZnifferFrames.</value>
    DataItemsCollection InnerZnifferFrames { get; set; }
    /// <summary>
    /// Gets or sets the capture settings.
    /// </summary>
    /// <value>The capture settings.</value>
    CaptureSettings CaptureSettings { get; set; }
    /// <summary>
    /// Byte id, range 0 to 255. It widens without loss into the int keys of Sessions.
    /// </summary>
    byte SessionId { get; set; }
    IDictionary<int, string> Sessions { get; set; }
    /// <summary>
    /// Transfers the key.
    /// </summary>
    /// <param name="key">The key.</param>
    void TransferKey(byte[] key, bool isTemp);

    /// <summary>
    /// Gets the communication ports.
    /// </summary>
    /// <returns>IList&lt;CommunicationPort&gt;.</returns>
    IList<CommunicationPort> GetCommunicationPorts();
    /// <summary>
    /// Updates the frame header objects.
    /// </summary>
    void UpdateFrameInfo(IZnifferFrameModel znifferFrame=null);
    /// <summary>
    /// Recuperates the HA values if frame contains..
    /// </summary>
    /// <param name="di">The di.</param>
    /// <returns>HeaderValue.</returns>
    HeaderValue HeaderObjectNeeded(DataItem di);
    /// <summary>
    /// Recuperates the CommandClass values if frame contains..
    /// </summary>
    /// <param name="payload">The payload.</param>
    /// <returns>CommandClassValue[].</returns>
    CommandClassValue[] CommandClassesNeeded(byte[] payload);
    /// <summary>
    /// Processes the frame received.
    /// </summary>
    /// <param name="dataItem">The data item.</param>
    void ProcessFrameReceived(DataItem dataItem);
    /// <summary>
    /// Starts.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    void Start(CancellationToken cancellationToken);
    /// <summary>
    /// Stops this instance.
    /// </summary>
    void Stop();
    /// <summary>
    /// Restarts this instance.
    /// </summary>
    void Restart();
    void Pause();
    void ResetParser();
    void ClearZnifferFrames();
    /// <summary>
    /// Rebuilds the given trace view's frames and takes a token for cancelling a long refresh.
    /// </summary>
    void RefreshZnifferFrames(ITraceModel traceModel, CancellationToken cancellationToken);
  }
}
