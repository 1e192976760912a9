/*
 * Holds the state and commands of one zniffer capture document. The constructor creates the dialog
 * and frame view models. InitializeCommands builds the document commands from one IZnifferService,
 * then gives TraceModel, and every trace view later added to TraceViewModels, its own set of
 * per-view commands. Bindable properties raise change notifications through Notify or
 * RaisePropertyChanged, while several others are plain auto-properties that notify nothing.
 * Cancellation is signalled by setting IsCancelling or IsSelectedItemChangedCancelling, and
 * IsUserCancelled consumes it once.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using Utils;
using Utils.Events;
using Utils.UI;
using ZWave;
using ZWave.Layers;
using ZWaveZniffer;
using ZWaveZniffer.Enums;
using ZWaveZniffer.Interfaces;
using ZWaveZnifferUI.ViewModels;
using ZWave.Xml;
using ZWave.Xml.FrameHeader;

namespace ZWaveZnifferUI.Models
{
    public class ZnifferModel : EntityBase, IZnifferModel, IDisposable
    {
        #region Fileds
        private DateTime _lastGcCollect = DateTime.MinValue;
        private DateTime _lastUpdate = DateTime.Now;

        /// <summary>
        /// FirmwareVersion reports this value unless the programmer model is in debug mode.
        /// </summary>
        private const int EmbeddedFirmwareVersion = 0xFF; //255

        private bool _isEnabled = true;

        private string _storagePath;
        private string _connectionName;
        private bool _isBusy;
        private string _busyMessage;
        private bool _isCancelling;
        private string _keysPath;
        private IZnifferFrameModel _frameInfoModel;
        /// <summary>
        /// InitializeCommands hooks CollectionChanged on this instance. A collection assigned later
        /// through the TraceViewModels setter carries no such handler, so views added to it get no
        /// commands.
        /// </summary>
        private ObservableCollection<ITraceModel> _traceViewModels = new ObservableCollection<ITraceModel>();
        private bool _isPortsEnabled;
        private bool _isFreqsEnabled;
        private byte _currentFrameFrequency;
        private CommandBase _activeCommand;
        private CommandBase _cancelActiveCommand;
        #endregion

        #region Properties

#pragma warning disable CA1822 // Mark members as static
        /// <summary>
        /// Not created by the constructor; it must be assigned before InitializeCommands, which
        /// attaches per-view commands to it.
        /// </summary>
        public ITraceModel TraceModel { get; set; }
        public ISaveFileModel SaveFileDialog { get; set; }
        public IFolderBrowserModel FolderBrowserDialog { get; set; }
        public INetworkLoadModel NetworkLoadModel { get; set; }
        public IProgrammerModel ProgrammerModel { get; set; }
        public IZnifferFrameModel ZnifferFrameModel { get; set; }
        public ISocketAddressModel SocketAddressDialog { get; set; }
        public IGoToLineModel GoToLineDialog { get; set; }


        /// <summary>
        /// Every command below except XmlReloadCommand is created by InitializeCommands; before
        /// that call they are null.
        /// </summary>
        public DecryptCommand DecryptCommand { get; private set; }
        public LoadKeysCommand LoadKeysCommand { get; private set; }
        public CommentCommand CommentCommand { get; private set; }
        public GetFrequenciesCommand GetFrequenciesCommand { get; private set; }
        public DropFilterCommand DropFilterCommand { get; private set; }
        public FindCommand FindCommand { get; private set; }
        public GoToCommand GoToCommand { get; private set; }
        public PauseCommand PauseCommand { get; private set; }
        public SaveCommand SaveCommand { get; private set; }
        public SaveFilteredDialogCommand SaveFilteredDialogCommand { get; private set; }
        public SaveSelectedDialogCommand SaveSelectedDialogCommand { get; private set; }
        public ExportGmlCommand ExportGmlCommand { get; private set; }
        public StopCommand StopCommand { get; private set; }
        public RestartCommand RestartCommand { get; private set; }
        public TabAddCommand TabAddCommand { get; private set; }
        public TabCloseCommand TabCloseCommand { get; private set; }
        public ToggleFilterCommand ToggleFilterCommand { get; private set; }
        public XmlReloadCommand XmlReloadCommand { get; private set; }

#pragma warning restore CA1822 // Mark members as static
        /// <summary>
        /// TraceModel must already be set, and it must be a TraceViewModel whose FilterModel and
        /// FindFilterModel are FilterViewModel instances. InitializeTraceCommands reaches them
        /// through as-casts, so any other type ends in a NullReferenceException.
        /// </summary>
        public void InitializeCommands(IZnifferService znifferService)
        {
            this.DecryptCommand = new DecryptCommand(znifferService);
            this.LoadKeysCommand = new LoadKeysCommand(znifferService);
            this.CommentCommand = new CommentCommand(znifferService);
            this.GetFrequenciesCommand = new GetFrequenciesCommand(znifferService);
            this.DropFilterCommand = new DropFilterCommand(znifferService);
            this.FindCommand = new FindCommand(znifferService);
            this.GoToCommand = new GoToCommand(znifferService);
            this.PauseCommand = new PauseCommand(znifferService);
            this.SaveCommand = new SaveCommand(znifferService);
            this.SaveFilteredDialogCommand = new SaveFilteredDialogCommand(znifferService);
            this.SaveSelectedDialogCommand = new SaveSelectedDialogCommand(znifferService);
            this.ExportGmlCommand = new ExportGmlCommand(znifferService);
            this.StopCommand = new StopCommand(znifferService);
            this.RestartCommand = new RestartCommand(znifferService);
            this.TabAddCommand = new TabAddCommand(znifferService);
            this.TabCloseCommand = new TabCloseCommand(znifferService);
            this.ToggleFilterCommand = new ToggleFilterCommand(znifferService);

            // Per-view commands are built with the trace model they act on, so each view gets its
            // own instances rather than sharing one set.
            this.InitializeTraceCommands(znifferService, this.TraceModel);
            // A tab added by TabAddCommand gets the same commands as the document's own view.
            this.TraceViewModels.CollectionChanged += (sender, e) =>
            {
                // NewItems is null for removals and resets, so the empty array makes those events
                // run the loop zero times. Only added views are initialised, and a removed view
                // keeps the commands it already has.
                foreach (ITraceModel added in e.NewItems ?? new ITraceModel[0])
                    this.InitializeTraceCommands(znifferService, added);
            };
        }

        /// <summary>
        /// The commands a trace view's grid, context menu and filter/find popups run, on that view.
        /// </summary>
        public void InitializeTraceCommands(IZnifferService znifferService, ITraceModel traceModel)
        {
            (traceModel as TraceViewModel).AutoSizeCommand = new AutoSizeCommand(znifferService);
            (traceModel as TraceViewModel).ColumnFilterCommand = new ColumnFilterCommand(znifferService, traceModel);
            (traceModel as TraceViewModel).ColumnFilterClearCommand = new ColumnFilterClearCommand(znifferService, traceModel);
            (traceModel as TraceViewModel).HSrcCommand = new HSrcCommand(znifferService, traceModel);
            (traceModel as TraceViewModel).HDestCommand = new HDestCommand(znifferService, traceModel);
            (traceModel as TraceViewModel).HSrcDestCommand = new HSrcDestCommand(znifferService, traceModel);
            (traceModel as TraceViewModel).HCmdClassCommand = new HCmdClassCommand(znifferService, traceModel);
            (traceModel as TraceViewModel).HCmdCommand = new HCmdCommand(znifferService, traceModel);
            (traceModel as TraceViewModel).HSpanThreadCommand = new HSpanThreadCommand(znifferService, traceModel);
            (traceModel as TraceViewModel).HClearCommand = new HClearCommand(znifferService, traceModel);
            (traceModel as TraceViewModel).FNodeIdCommand = new FNodeIdCommand(znifferService, traceModel);
            (traceModel as TraceViewModel).FNodeIdClearCommand = new FNodeIdClearCommand(znifferService, traceModel);
            (traceModel as TraceViewModel).FHomeIdCommand = new FHomeIdCommand(znifferService, traceModel);
            (traceModel as TraceViewModel).FHomeIdClearCommand = new FHomeIdClearCommand(znifferService, traceModel);

            (traceModel as TraceViewModel).OnSelectedItemsChangedCommand = new OnSelectedItemsChangedCommand(znifferService, traceModel);
            (traceModel.FilterModel as FilterViewModel).OkCommand = new ColumnFilterOkCommand(znifferService, traceModel);
            (traceModel.FindFilterModel as FilterViewModel).OkCommand = new FindNextCommand(znifferService, traceModel);
        }

        #endregion

        #region Constructors
        /// <summary>
        /// TraceModel, DataSource and Frequencies are not created here and start null.
        /// ZnifferFrameModel and FrameInfoModel get two separate ZnifferFrameViewModel instances.
        /// </summary>
        public ZnifferModel()
        {
            this.SaveFileDialog = new SaveFileDialogViewModel();
            this.FolderBrowserDialog = new FolderBrowserDialogViewModel();
            this.NetworkLoadModel = new NetworkLoadModel();
            this.ProgrammerModel = new ProgrammerViewModel();
            this.ZnifferFrameModel = new ZnifferFrameViewModel();
            this.SocketAddressDialog = new SocketAddressViewModel();
            this.GoToLineDialog = new GoToLineViewModel();
            this.FrameInfoModel = new ZnifferFrameViewModel();
            this.FrameInfoSettings = new FrameInfoSettings();
            this.ApplicationSO = new ApplicationStatusObject();
            this.TabbedMO = new TabbedModelObject();
            this.StorageHeader = new StorageHeader();

            // Both flags default to false in their fields, so these lines make ports and
            // frequencies selectable from the start.
            this.IsPortsEnabled = true;
            this.IsFreqsEnabled = true;

        }
        #endregion
        #region Methods
        /// <summary>
        /// Reports a pending cancel exactly once: if either flag is set, both are cleared and true
        /// is returned. For example, with IsCancelling true the first call returns true and the
        /// next returns false. The clearing goes through the IsCancelling setter, which also resets
        /// IsShowMessage.
        /// </summary>
        private bool IsUserCancelled()
        {
            if (this.IsCancelling || this.IsSelectedItemChangedCancelling)
            {
                this.IsCancelling = this.IsSelectedItemChangedCancelling = false;
                return true;
            }
            return false;
        }

        private void OnCurrentFrequencyChanged()
        {
            var data = new byte[1];
            data[0] = this.CurrentFrequency;
        }
        #endregion
        #region IZnifferModel Members
        public AppDocumentStates State { get; set; }
        public ApplicationStatusObject ApplicationSO { get; set; }
        public TabbedModelObject TabbedMO { get; set; }
        public FrameInfoSettings FrameInfoSettings { get; set; }
        public IDataSource DataSource { get; set; }
        public IDataSource DebugDataSource { get; set; }


        public string StoragePath { get { return this._storagePath; } set { this._storagePath = value; this.RaisePropertyChanged("StoragePath"); } }
        /// <summary>
        /// Plain auto-property left null by the constructor, unlike the pre-filled collection in
        /// DataSourceModel.
        /// </summary>
        public ObservableCollection<RadioFrequency> Frequencies { get; set; }

        /// <summary>
        /// Plain auto-property with no notification, unlike CurrentFrameFrequency.
        /// </summary>
        public byte CurrentFrequency { get; set; }
        public int BeamingCounter { get; set; }
        public bool HasUnsavedData { get; set; }
        #region Cancelling
        /// <summary>
        /// Second flag checked by IsUserCancelled. Unlike IsCancelling, setting it neither notifies
        /// nor touches IsShowMessage.
        /// </summary>
        public bool IsSelectedItemChangedCancelling { get; set; }
        public int LineNo { get; set; }
        public bool IsShowMessage { get; set; }
        public int WatchCounter { get; set; }
        #endregion


        public object ConvertToTraceFrame(IntRef frame, object converters = null)
        {
            return null;
        }

        public String ConnectionName { get { return this._connectionName; } set { this._connectionName = value; this.RaisePropertyChanged("ConnectionName"); } }

        /// <summary>
        /// Read from ProgrammerModel on every access: 0 while its debug mode is on, otherwise the
        /// constant 0xFF. ProgrammerModel must not be null when this is read.
        /// </summary>
        public int FirmwareVersion
        {
            get
            {
                if (ProgrammerModel.IsDebugEnabled) return 0;
                return EmbeddedFirmwareVersion;
            }
        }
        /// <summary>
        /// Setting false clears BusyMessage first, so the next busy state starts without the old
        /// message.
        /// </summary>
        public bool IsBusy { get { return this._isBusy; } set { if (!value) this.BusyMessage = null; this._isBusy = value; this.Notify("IsBusy"); } }
        public string BusyMessage { get { return this._busyMessage; } set { this._busyMessage = value; this.Notify("BusyMessage"); } }
        /// <summary>
        /// IsEnabled is flag for disabling all ports connections.
        /// </summary>
        public bool IsEnabled { get { return this._isEnabled; } set { this._isEnabled = value; this.Notify("IsEnabled"); } }
        /// <summary>
        /// Every assignment, true or false, also resets IsShowMessage to false. The notification
        /// goes through RaisePropertyChanged rather than Notify.
        /// </summary>
        public bool IsCancelling { get { return this._isCancelling; } set { this._isCancelling = value; this.IsShowMessage = false; this.RaisePropertyChanged("IsCancelling"); } }
        public string KeysPath { get { return this._keysPath; } set { this._keysPath = value; this.Notify("KeysPath"); } }
        /// <summary>
        /// Starts as the ZnifferFrameViewModel created in the constructor; replacing it raises a
        /// FrameInfoModel change notification.
        /// </summary>
        public IZnifferFrameModel FrameInfoModel { get { return _frameInfoModel; } set { _frameInfoModel = value; this.RaisePropertyChanged("FrameInfoModel"); } }
        public StorageHeader StorageHeader { get; set; }
        /// <summary>
        /// For MultiChannel networks
        /// </summary>
        public ObservableCollection<ITraceModel> TraceViewModels { get { return this._traceViewModels; } set { this._traceViewModels = value; this.Notify("TraceViewModels"); } }
        public bool IsPortsEnabled
        {
            get
            {
                return _isPortsEnabled;
            }
            set
            {
                _isPortsEnabled = value;
                Notify("IsPortsEnabled");
            }
        }

        public bool IsFreqsEnabled
        {
            get
            {
                return _isFreqsEnabled;
            }
            set
            {
                _isFreqsEnabled = value;
                Notify("IsFreqsEnabled");
            }
        }

        public byte CurrentFrameFrequency
        {
            get
            {
                return _currentFrameFrequency;
            }
            set
            {
                _currentFrameFrequency = value;
                Notify("CurrentFrameFrequency");
            }
        }
        #endregion
        #region IZnifferModel Members
        public CommandBase ActiveCommand { get { return this._activeCommand; } set { this._activeCommand = value; this.Notify("ActiveCommand"); } }
        public CommandBase CancelActiveCommand { get { return this._cancelActiveCommand; } set { this._cancelActiveCommand = value; this.Notify("CancelActiveCommand"); } }


        public void NotifyZnifferChanged(NotifyZnifferProperty notifyProperty, object data = null)
        {
        }


        public object GetTraceFrames(int skip, int? take = null)
        {
            return null;
        }

        #endregion IZnifferModel Members
        /// <summary>
        /// Does nothing in this class; because it is virtual, a subclass can supply the reset.
        /// </summary>
        public virtual void ResetParser()
        {

        }
        #region IDisposable Support
        /// <summary>
        /// Set by Dispose(bool), so repeated calls skip the disposing branch.
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Marks the object disposed on every call; the disposing branch is entered only on the
        /// first call made with disposing true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {

                }
            }
            disposedValue = true;
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion
    }
}
