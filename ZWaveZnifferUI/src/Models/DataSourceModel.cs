/*
 * Holds the state a data-source picker binds to: capture ports and debug ports, the current file,
 * port and debug port, radio frequencies with a byte-keyed lookup, and busy and enabled flags.
 * InitializeCommands builds every command from one IDataSourceService, so the command properties
 * stay null until it runs. Most setters raise a change notification through Notify. SetBusy keeps
 * IsBusy and IsEnabled opposite and raises BusySet. BeginInvoke and Invoke run work on the WPF
 * dispatcher when one exists and fall back when it does not.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using Utils;
using Utils.UI;
using ZWave.Layers;
using ZWaveZniffer;
using ZWaveZniffer.Enums;
using ZWaveZniffer.Interfaces;
using ZWaveZnifferUI.ViewModels;
using ZWave;
using ZWave.Xml;
using ZWave.Xml.FrameHeader;

namespace ZWaveZnifferUI.Models
{
    public class DataSourceModel : EntityBase, IDataSourceModel
    {
        #region Properties
        public DebugPortSelectCommand DebugPortSelectCommand { get; private set; }
        public DetectPortsCommand DetectPortsCommand { get; private set; }
        public RescanPortsCommand RescanPortsCommand { get; private set; }
        public PortSelectCommand PortSelectCommand { get; private set; }
        public FreqSelectCommand FreqSelectCommand { get; private set; }
        public OnSelectedPortCommand OnSelectedPortCommand { get; private set; }
        public CommandBase ShowAddAddPortManuallyCommand { get; private set; }
        public Func<object, DialogSettings, bool> ShowDialog { get; set; }

        /// <summary>
        /// Starts true so the bound controls are usable before the first SetBusy call.
        /// </summary>
        private bool _isEnabled = true;

        private bool _isBusy;
        private string _busyMessage;
        private CommandBase _activeCommand;
        private CommandBase _cancelActiveCommand;



        /// <summary>
        /// Both lists start as ObservableCollection so bound views see items being added or
        /// removed; the Ports and DebugPorts setters accept any IList and replace the instance
        /// outright.
        /// </summary>
        private IList<IDataSource> _ports = new ObservableCollection<IDataSource>();
        private IList<IDataSource> _debugPorts = new ObservableCollection<IDataSource>();
        private FileDataSource _currentFile;
        private IDataSource _currentPort;
        private IDataSource _currentDebugPort;
        private ObservableCollection<RadioFrequency> _frequencies = new ObservableCollection<RadioFrequency>();
        private RadioFrequency _currentFrequency;
        private string _manuallyAddedPort;
        #endregion
        #region Constructor
        public DataSourceModel()
        {
            // The lookup starts empty here; the other collections are created at their field
            // declarations instead.
            FrequencyDictionary = new System.Collections.Generic.Dictionary<byte, RFrequency>();
        }

        /// <summary>
        /// Every command receives the same service instance; call this before binding, because each
        /// command property is null until then.
        /// </summary>
        public void InitializeCommands(IDataSourceService dataSourceService)
        {
            this.DebugPortSelectCommand = new DebugPortSelectCommand(dataSourceService);
            this.DetectPortsCommand = new DetectPortsCommand(dataSourceService);
            this.RescanPortsCommand = new RescanPortsCommand(dataSourceService);
            this.PortSelectCommand = new PortSelectCommand(dataSourceService);
            this.FreqSelectCommand = new FreqSelectCommand(dataSourceService);
            this.OnSelectedPortCommand = new OnSelectedPortCommand(dataSourceService);
            // Opens a modal AddPortManuallyViewModel dialog through the service. Only when
            // ShowDialog returns true is the typed address added as an IPv4 port on the fixed port
            // number 4901; a cancelled dialog changes nothing.
            this.ShowAddAddPortManuallyCommand = new CommandBase(
                (x, y) =>
                {
                    var model = new AddPortManuallyViewModel();
                    if (dataSourceService.ShowDialog(model, new DialogSettings { Title = "Z-Wave Zniffer", Description = "Add Port Address", IsModal = true }))
                        dataSourceService.AddIPv4Port(model.ManuallyAddedPort, 4901);
                }
                );
        }
        #endregion
        #region Methods
        #region Public
        public event Utils.Events.EventDelegate<Utils.Events.EventArgs<bool>> BusySet;

        /// <summary>
        /// Sets both flags before raising BusySet, so handlers see a consistent state.
        /// SetBusy(true) leaves IsBusy true and IsEnabled false, then raises BusySet with true;
        /// SetBusy(false) also clears BusyMessage through the IsBusy setter. With no subscribers
        /// the event is skipped.
        /// </summary>
        public void SetBusy(bool isBusy)
        {
            this.IsBusy = isBusy;
            this.IsEnabled = !isBusy;
            if (this.BusySet != null)
            {
                this.BusySet(new Utils.Events.EventArgs<bool>(isBusy));
            }
        }
        #endregion
        #endregion
        /// <summary>
        /// Turning busy off clears BusyMessage first, so the next busy state does not show a stale
        /// message.
        /// </summary>
        public bool IsBusy { get { return this._isBusy; } set { if (!value) this.BusyMessage = null; this._isBusy = value; this.Notify("IsBusy"); } }
        public string BusyMessage { get { return this._busyMessage; } set { this._busyMessage = value; this.Notify("BusyMessage"); } }

        public CommandBase ActiveCommand { get { return this._activeCommand; } set { this._activeCommand = value; this.Notify("ActiveCommand"); } }
        public CommandBase CancelActiveCommand { get { return this._cancelActiveCommand; } set { this._cancelActiveCommand = value; this.Notify("CancelActiveCommand"); } }

        public bool IsEnabled { get { return this._isEnabled; } set { this._isEnabled = value; this.Notify("IsEnabled"); } }
        /// <summary>
        /// This set of objects is a list of available sources. 
        /// E.g. Zniffers on COM or USB ports.
        /// </summary>
        public IList<IDataSource> Ports { get { return this._ports; } set { this._ports = value; this.Notify("Ports"); } }
        public IList<IDataSource> DebugPorts { get { return this._debugPorts; } set { this._debugPorts = value; this.Notify("DebugPorts"); } }
        public FileDataSource CurrentFile { get { return this._currentFile; } set { this._currentFile = value; this.Notify("CurrentFile"); } }
        public IDataSource CurrentPort { get { return this._currentPort; } set { this._currentPort = value; this.Notify("CurrentPort"); } }
        public IDataSource CurrentDebugPort { get { return this._currentDebugPort; } set { this._currentDebugPort = value; this.Notify("CurrentDebugPort"); } }
        /// <summary>
        /// Plain auto-property: unlike its neighbours, changing it raises no notification, so
        /// bindings do not refresh.
        /// </summary>
        public string StoragePath { get; set; }

        public ObservableCollection<RadioFrequency> Frequencies { get { return this._frequencies; } set { this._frequencies = value; this.Notify("Frequencies"); } }
        /// <summary>
        /// Frequency code, RZW_REGION_xxx, to RFrequency dictionary
        /// </summary>
        public Dictionary<byte, RFrequency> FrequencyDictionary { get; set; }
        public RadioFrequency CurrentFrequency { get { return this._currentFrequency; } set { this._currentFrequency = value; this.Notify("CurrentFrequency"); } }
        public byte LastUsedFrequency { get; set; }
        public string ForceFrequency { get; set; }
        public string ForcePort { get; set; }
        public string ManuallyAddedPort { get { return _manuallyAddedPort; } set { _manuallyAddedPort = value; this.Notify("ManuallyAddedPort"); } }
        /// <summary>
        /// Returns without waiting. Under WPF the action is queued on the UI dispatcher; otherwise
        /// it runs on a thread-pool thread, not on the caller's thread.
        /// </summary>
        public void BeginInvoke(Action action)
        {
            // The null-conditional covers both a missing Application and an Application without a
            // dispatcher.
            if (Application.Current?.Dispatcher != null)
                Application.Current.Dispatcher.BeginInvoke(action);
            else
                System.Threading.ThreadPool.QueueUserWorkItem((d) => action.Invoke());
        }
        /// <summary>
        /// Waits for the action to finish: it is marshalled to the UI thread under WPF, or
        /// otherwise run inline on the caller's thread.
        /// </summary>
        public void Invoke(Action action)
        {
            if (Application.Current?.Dispatcher != null)
                Application.Current.Dispatcher.Invoke(action);
            else
                // Not a WPF application, won't invoke the event on a different thread
                action.Invoke();
        }

    }
}
