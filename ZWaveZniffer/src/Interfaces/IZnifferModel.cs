using System;
using System.Collections.ObjectModel;
using Utils;
using Utils.UI;
using ZWave;
using ZWave.Xml.FrameHeader;
using ZWave.ZnifferApplication;
using ZWaveZniffer.Colors;
using ZWaveZniffer.Enums;

namespace ZWaveZniffer.Interfaces
{
  /// <summary>
  /// Interface IZnifferModel
  /// </summary>
  public interface IZnifferModel : IDisposable
  {
    /// <summary>
    /// Gets or sets the active command.
    /// </summary>
    /// <value>The active command.</value>
    CommandBase ActiveCommand { get; set; }
    /// <summary>
    /// Gets or sets the cancel active command.
    /// </summary>
    /// <value>The cancel active command.</value>
    CommandBase CancelActiveCommand { get; set; }

    /// <summary>
    /// The dialog models below have getters only, so callers use the instances this document owns
    /// and cannot swap them.
    /// </summary>
    IFolderBrowserModel FolderBrowserDialog { get; }
    ISaveFileModel SaveFileDialog { get; }
    IGoToLineModel GoToLineDialog { get; }

    /// <summary>
    /// Getter only; TraceViewModels holds the full set of trace views.
    /// </summary>
    ITraceModel TraceModel { get; }

    ISocketAddressModel SocketAddressDialog { get; }

    /// <summary>
    /// Header of the same type that the trace save methods take.
    /// </summary>
    StorageHeader StorageHeader { get; set; }

    /// <summary>
    /// Gets or sets the trace view models.
    /// </summary>
    /// <value>The trace view models.</value>
    ObservableCollection<ITraceModel> TraceViewModels { get; set; }
    AppDocumentStates State { get; set; }
    ObservableCollection<RadioFrequency> Frequencies { get; set; }
    /// <summary>
    /// A byte, the same key type as the data source model's FrequencyDictionary and
    /// LastUsedFrequency.
    /// </summary>
    byte CurrentFrequency { get; set; }
    /// <summary>
    /// Details pane model for the selected frame.
    /// </summary>
    IZnifferFrameModel FrameInfoModel { get; set; }
    INetworkLoadModel NetworkLoadModel { get; }
    ApplicationStatusObject ApplicationSO { get; set; }
    TabbedModelObject TabbedMO { get; set; }

    FrameInfoSettings FrameInfoSettings { get; set; }
    /// <summary>
    /// Gets or sets the history frequency.
    /// </summary>
    /// <value>The history frequency.</value>
    byte CurrentFrameFrequency { get; set; }
    /// <summary>
    /// Gets the firmware version.
    /// </summary>
    /// <value>The firmware version.</value>
    int FirmwareVersion { get; }
    /// <summary>
    /// Gets or sets a value indicating whether this instance is selected item changed cancelling.
    /// </summary>
    /// <value><c>true</c> if this instance is selected item changed cancelling; otherwise, <c>false</c>.</value>
    bool IsSelectedItemChangedCancelling { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether this instance is cancelling.
    /// </summary>
    /// <value><c>true</c> if this instance is cancelling; otherwise, <c>false</c>.</value>
    bool IsCancelling { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether this instance has unsaved data.
    /// </summary>
    /// <value><c>true</c> if this instance has unsaved data; otherwise, <c>false</c>.</value>
    bool HasUnsavedData { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether this instance is show message.
    /// </summary>
    /// <value><c>true</c> if this instance is show message; otherwise, <c>false</c>.</value>
    bool IsShowMessage { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether this instance is ports enabled.
    /// </summary>
    /// <value><c>true</c> if this instance is ports enabled; otherwise, <c>false</c>.</value>
    bool IsPortsEnabled { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether this instance is freqs enabled.
    /// </summary>
    /// <value><c>true</c> if this instance is freqs enabled; otherwise, <c>false</c>.</value>
    bool IsFreqsEnabled { get; set; }
    /// <summary>
    /// Gets or sets the DataSource name.
    /// </summary>
    /// <value>The DataSource name.</value>
    string ConnectionName { get; set; }
    /// <summary>
    /// Gets or sets the line no.
    /// </summary>
    /// <value>The line no.</value>
    int LineNo { get; set; }
    /// <summary>
    /// Gets or sets the Beaming counter.
    /// </summary>
    /// <value>The Beaming counter.</value>
    int BeamingCounter { get; set; }
    /// <summary>
    /// Gets or sets the watch counter.
    /// </summary>
    /// <value>The watch counter.</value>
    int WatchCounter { get; set; }
    /// <summary>
    /// Gets or sets the DataSource.
    /// </summary>
    /// <value>The DataSource.</value>
    IDataSource DataSource { get; set; }
    /// <summary>
    /// Gets or sets the debug data source.
    /// </summary>
    /// <value>The debug data source.</value>
    IDataSource DebugDataSource { get; set; }
    /// <summary>
    /// Gets or sets the storage path.
    /// </summary>
    /// <value>The storage path.</value>
    string StoragePath { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether this instance is busy.
    /// </summary>
    /// <value><c>true</c> if this instance is busy; otherwise, <c>false</c>.</value>
    bool IsBusy { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether this instance is enabled.
    /// </summary>
    /// <value><c>true</c> if this instance is enabled; otherwise, <c>false</c>.</value>
    bool IsEnabled { get; set; }
    /// <summary>
    /// Gets or sets the busy message.
    /// </summary>
    /// <value>The busy message.</value>
    string BusyMessage { get; set; }
    /// <summary>
    /// Path of the kind that IStoredKeysLoader.LoadKeys takes.
    /// </summary>
    string KeysPath { get; set; }

    /// <summary>
    /// Gets the trace frames.
    /// </summary>
    /// <param name="skip">The skip.</param>
    /// <param name="take">The take.</param>
    /// <returns>IEnumerable.</returns>
    object GetTraceFrames(int skip, int? take = null);

    /// <summary>
    /// Converts to trace frame.
    /// </summary>
    /// <param name="frame">The frame.</param>
    /// <param name="converters">The converters.</param>
    /// <returns>TraceFrame.</returns>
    object ConvertToTraceFrame(IntRef frame, object converters = null);

    /// <summary>
    /// Notifies the zniffer changed.
    /// </summary>
    /// <param name="notifyProperty">The notify property.</param>
    /// <param name="data">Additional data.</param>
    void NotifyZnifferChanged(NotifyZnifferProperty notifyProperty, object data=null);

    /// <summary>
    /// Initializes the commands.
    /// </summary>
    /// <param name="znifferService">The zniffer service.</param>
    void InitializeCommands(IZnifferService znifferService);
  }

}
