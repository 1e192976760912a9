/*
 * Acts as the top-level container that loads the Z-Wave command, frame and color definitions once
 * and then creates, tracks and removes sniffer services, one per string key. The constructor
 * optionally reads an app-data folder name from XmlFilesLocation.txt. For each XML file it tries
 * the program's Xml folder, then that app-data path, then a copy written out from an embedded
 * resource. Create picks a service type from the data source, passes it the shared definitions and
 * dispatcher delegates, builds its model and makes it active. DisposeAndRemove saves the active
 * model's view settings and last-used source into UISO before dropping the entry.
 */
using System.Xml.Serialization;
using System.Linq;
using System.Xml;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Utils;
using Utils.UI;
using ZWave.Layers;
using ZWave.Xml.Application;
using ZWaveZniffer;
using ZWaveZniffer.Colors;
using ZWaveZniffer.Commands;
using ZWaveZniffer.Interfaces;
using ZWaveZniffer.Services;
using ZWaveZnifferUI.Models;
using ZWaveZnifferUI.ViewModels;
using DataSourceService = ZWaveZniffer.Services.DataSourceService;
using HeaderStore = ZWave.ZnifferApplication.HeaderStore;
using FrameDefinition = ZWave.Xml.FrameHeader.FrameDefinition;
using Header = ZWave.Xml.FrameHeader.Header;

namespace ZWaveZnifferUI
{
    /// <summary>
    /// Represents UI machinery, providing a topmost service container. 
    /// </summary>
    public class AppZnifferContainer
        : EntityBase, IZnifferContainer
    {
        /// <summary>
        /// Passed to every command, to the data source service and to each created service. The
        /// parameterless constructor leaves it null.
        /// </summary>
        public Func<object, DialogSettings, bool> _showDialog;

        /// <summary>
        /// These three names are used for each lookup location and also to match embedded resource
        /// names by suffix.
        /// </summary>
        private const string ZwaveDefinitionFile = "ZWave_cmd_classes.xml";
        private const string FrameDefinitionFile = "FrameDefinition.xml";
        private const string ColorSettingsFile = "ColorSettings.xml";
        public ZWaveZniffer.OpenCommand OpenCommand { get; set; }
        public CommandBase StartCommand { get; set; }
        public NewCommand NewCommand { get; set; }
        public AboutCommand AboutCommand { get; set; }
        public XmlReloadCommand XmlReloadCommand { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AppZnifferContainer"/> class.
        /// </summary>
        public AppZnifferContainer()
            : this(new UIStatusObject(), null)
        {
        }


        /// <summary>
        /// Maps a document key to its service. Create uses Add, so a repeated key throws.
        /// </summary>
        private Dictionary<string, IZnifferService> _innerList = new Dictionary<string, IZnifferService>();
        private readonly object _invokeLocker = new object();
        /// <summary>
        /// These three paths are set only when XmlFilesLocation.txt exists. Otherwise they stay
        /// null, File.Exists on them is false, and embedded copies are written to the current
        /// directory.
        /// </summary>
        private readonly string _zwaveAppXml;
        private readonly string _zwaveFrameXml;
        private readonly string _colorsXml;
        /// <summary>
        /// Writing this field directly skips the change notification raised by the
        /// ActiveZnifferModel setter.
        /// </summary>
        public IZnifferModel _activeZnifferModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="AppZnifferContainer"/> class.
        /// </summary>
        /// <param name="uiso"> UI Status object, provided by WPF or some other similar machinery </param>
        /// <param name="showDialog">Common dialog window creation functionality</param>
        public AppZnifferContainer(UIStatusObject uiso, Func<object, DialogSettings, bool> showDialog)
        {
            UISO = uiso;
            // The file holds a folder under the roaming ApplicationData folder. If it holds a
            // rooted path, Path.Combine returns that path unchanged.
            var configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XmlFilesLocation.txt");

            if (File.Exists(configFile))
            {
                var location = File.ReadAllText(configFile).Trim();
                var appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), location);
                _zwaveAppXml = Path.Combine(appDataPath, ZwaveDefinitionFile);
                _zwaveFrameXml = Path.Combine(appDataPath, FrameDefinitionFile);
                _colorsXml = Path.Combine(appDataPath, ColorSettingsFile);
            }

            InitializeZWaveDefinition();
            InitializeFrameDefinition();
            InitializeColors();

            _showDialog = showDialog;
            var dataSourceService = new DataSourceService(new DataSourceModel(), new DiscoverIpDevicesViewModel(), new SelectPartialTraceViewModel());
            dataSourceService.Invoke = Invoke;
            dataSourceService.BeginInvoke = BeginInvoke;
            dataSourceService.ShowDialog = _showDialog;
            dataSourceService.FrameDefinition = FrameDefinition;
            dataSourceService.IsSystemVersion = IsSystemVersion;
            DataSourceService = dataSourceService;

            CaptureSettingsDialog = new CaptureSettingsViewModel();

            ZnifferModels = new ObservableCollection<IZnifferModel>();

            (CaptureSettingsDialog as CaptureSettingsViewModel).BrowseFileCommand = new SaveFileCommand(this, _showDialog);
            // Valid scale indexes are 0 through 8. A stored value such as 9 or -1 is reset to 3.
            if (UISO.ContentScaleIndex < 0 || UISO.ContentScaleIndex > 8)
                UISO.ContentScaleIndex = 3;

            OpenCommand = new OpenCommand(this, _showDialog);
            StartCommand = new StartCommand(this, _showDialog);
            NewCommand = new NewCommand(this, _showDialog);
            AboutCommand = new AboutCommand(this, _showDialog);
            XmlReloadCommand = new XmlReloadCommand(this, _showDialog);
        }

        public IDataSourceService DataSourceService { get; private set; }

        public IDataSourceModel DataSourceModel { get { return DataSourceService.DataSourceModel; } }

        public IList<IZnifferModel> ZnifferModels { get; private set; }

        public ICaptureSettingsModel CaptureSettingsDialog { get; private set; }

        public IZnifferModel ActiveZnifferModel
        {
            get { return _activeZnifferModel; }
            private set
            {
                _activeZnifferModel = value;
                Notify("ActiveZnifferModel");
            }
        }

        /// <summary>
        /// Same as the three-argument overload, with no debug data source.
        /// </summary>
        public IZnifferService Create(string key, IDataSource dataSource)
        {
            return Create(key, dataSource, null);
        }

        public IZnifferService Create(string key, IDataSource dataSource, IDataSource debugDataSource)
        {
            ZnifferService service = null;
            // Only these three source types produce a service. Any other source returns null, and
            // nothing is stored or shown.
            if (dataSource is MultiSocketDataSource)
                service = new PtiTcpZnifferService();
            else if (dataSource is SerialPortDataSource)
                service = new SerialZnifferService();
            else if (dataSource is FileDataSource)
                service = new FileZnifferService();

            if (service != null)
            {
                service.ColorSettings = ColorSettings;
                service.FrameDefinition = FrameDefinition;
                service.ZWaveDefinition = ZWaveDefinition;
                service.Invoke = Invoke;
                service.BeginInvoke = BeginInvoke;
                service.ShowDialog = _showDialog;

                var model = new ZnifferModel();
                // The trace view shares the service's frame collection, sessions, definitions and
                // security manager, so frames the service captures appear in it.
                model.TraceModel = new TraceViewModel(service.InnerZnifferFrames, service.Sessions, service.ColorSettings, service.FrameDefinition, service.ZWaveDefinition, service.SecurityManager);
                // The new model starts from the view settings, keys path and frame info layout
                // last saved in UISO by DisposeAndRemove.
                model.TraceModel.Settings = UISO.TraceViewSettings;
                model.KeysPath = UISO.LastUsedKeysPath;
                model.FrameInfoSettings.FillFrom(UISO.FrameInfoView);
                model.DataSource = dataSource;
                model.DebugDataSource = debugDataSource;

                model.InitializeCommands(service);
                // The `as` cast yields null when DataSourceService is not the concrete
                // DataSourceService type.
                model.GetFrequenciesCommand.DataSourceService = DataSourceService as DataSourceService;
                service.ZnifferModel = model;

                // A duplicate key throws here, after the service and model are fully wired. In
                // that case the model is never listed or activated.
                _innerList.Add(key, service);
               
                // The collection change is marshalled through Invoke so observers see it on the
                // dispatcher thread. The new model then becomes the active one.
                Invoke(() => ZnifferModels.Add(service.ZnifferModel));
                ActiveZnifferModel = service.ZnifferModel;
            }

            return service;
        }

        public bool Any()
        {
            return _innerList.Keys.Count > 0;
        }

        public void Clear()
        {
            // GetKeys returns a snapshot array, so removing entries inside the loop does not break
            // the enumeration.
            foreach (var key in GetKeys())
            {
                DisposeAndRemove(key);
            }
        }

        public IZnifferService Get(string key)
        {
            // The dictionary indexer throws KeyNotFoundException for an unknown key.
            return _innerList[key];
        }

		/// <summary>
		/// An unknown key throws on the first line. The service is disposed first but stays in the
		/// dictionary until the end, so later lookups by key still work. Settings are saved only
		/// when the removed model is the active one.
		/// </summary>
		public void DisposeAndRemove(string key)
        {
            _innerList[key].Dispose();

            Invoke(() => ZnifferModels.Remove(_innerList[key].ZnifferModel));
            if (ActiveZnifferModel != null && ActiveZnifferModel == _innerList[key].ZnifferModel)
            {
                UISO.TraceViewSettings.FillFrom(ActiveZnifferModel.TraceModel.Settings);
                UISO.FrameInfoView.FillFrom(ActiveZnifferModel.FrameInfoSettings);

                // Only serial and TCP services record their source. Closing a file trace leaves
                // the earlier last-used source values unchanged.
                if (_innerList[key] is SerialZnifferService)
                {
                    UISO.LastUsedFrequency = ActiveZnifferModel.CurrentFrequency;
                    UISO.LastUsedSerialPort = ActiveZnifferModel.DataSource?.SourceName;
                    UISO.LastUsedDebugSerialPort = ActiveZnifferModel.DebugDataSource?.SourceName;
                }
                else if (_innerList[key] is PtiTcpZnifferService)
                {
                    UISO.LastUsedSocketAddress = (ActiveZnifferModel.DataSource as MultiSocketDataSource)?.SourceName;
                    UISO.LastUsedSocketPort = (ActiveZnifferModel.DataSource as MultiSocketDataSource)?.Port;
                }

                UISO.LastUsedKeysPath = ActiveZnifferModel.KeysPath;
                // Collects the SourceId of each user-defined IP device. For example, ids "a" and
                // "b" are stored as "a;b". With no such devices, or null Ports, an empty string is
                // stored.
                var userDefinedIpDevices = DataSourceModel.Ports?.Where(xi => xi is MultiSocketDataSource).Where(x => (x as MultiSocketDataSource).IsUserDefined)
	                .Select(x => x.SourceId)
	                .ToArray();
                UISO.ManuallyAddedIPAddresses = userDefinedIpDevices != null && userDefinedIpDevices.Length != 0 ? String.Join(";", userDefinedIpDevices) : String.Empty;
                // The key being removed is still in the dictionary at this point, so it is passed
                // over: closing the only document leaves no active model.
                if (_innerList.Keys.Any(x => x != key))
                {
                    // Last picks the final remaining entry in the dictionary's enumeration order.
                    ActiveZnifferModel = _innerList.Last(x => x.Key != key).Value.ZnifferModel;
                }
                else
                {
                    ActiveZnifferModel = null;
                }
            }

            _innerList.Remove(key);
        }

        public bool Exists(string key)
        {
            return _innerList.ContainsKey(key);
        }

        public string[] GetKeys()
        {
            return _innerList.Keys.ToArray();
        }


        /// <summary>
        /// Asynchronous dispatcher method
        /// </summary>
        /// <param name="action">Action to perform with application's dispatcher</param>
		public void BeginInvoke(Action action)
        {
            // With no dispatcher, the action is queued to the thread pool. It then runs on a
            // worker thread rather than the calling thread.
            if (Application.Current.Dispatcher == null)
            {
                ThreadPool.QueueUserWorkItem(d => action());
                return;
            }
			
            Application.Current.Dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// Synchronous dispatcher method
        /// </summary>
        /// <param name="action">Action to perform with application's dispatcher</param>
		public void Invoke(Action action)
        {
            // With no dispatcher, the action runs inline. Otherwise the caller blocks until the
            // dispatcher runs it at DataBind priority.
            if (Application.Current.Dispatcher == null)
            {
                action();
            }
            else
            {
                Application.Current.Dispatcher.Invoke(action, DispatcherPriority.DataBind);
            }
        }
        #region Settings for each new ZnifferService
        public UIStatusObject UISO { get; set; }
        public ColorSettings ColorSettings { get; set; }
        public ZWaveDefinition ZWaveDefinition { get; set; }
        public FrameDefinition FrameDefinition { get; set; }

        /// <summary>
        /// True only when the definition has a command class with KeyId 1, that class has a command
        /// named ASSIGN_ID, and that command has at least one parameter. A missing step at any
        /// level gives false.
        /// </summary>
        public bool IsSystemVersion
        {
            get
            {
                var systemVersion = false;
                if (ZWaveDefinition != null)
                {
                    var systemClass = ZWaveDefinition.CommandClasses.FirstOrDefault(x => x.KeyId == 1);
                    if (systemClass != null)
                    {
                        var osVersionCommand = systemClass.Command.FirstOrDefault(x => x.Name == "ASSIGN_ID");
                        if (osVersionCommand != null)
                        {
                            systemVersion = osVersionCommand.Param != null &&
                                           osVersionCommand.Param.Count > 0;
                        }
                    }
                }

                return systemVersion;
            }
        }

        /// <summary>
        /// Loads only while ColorSettings is null, so calling this again after a successful load
        /// changes nothing. The program's Xml folder is tried first, then the app-data path, then a
        /// restored embedded copy.
        /// </summary>
        private void InitializeColors()
        {
            if (ColorSettings == null)
            {
                var colorsXmlFilePath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Xml", ColorSettingsFile));
                if (File.Exists(colorsXmlFilePath))
                {
                    LoadColors(colorsXmlFilePath);
                }
                else if (File.Exists(_colorsXml))
                {
                    LoadColors(_colorsXml);
                }
                else
                {
                    // The embedded copy is written to the app-data path. When that path is null,
                    // it goes to the current directory under the plain file name.
                    var defaultColorsFilePath = RestoreFromEmbeddedResource(ColorSettingsFile, _colorsXml);
                    if (File.Exists(defaultColorsFilePath))
                        LoadColors(defaultColorsFilePath);
                }
            }
        }

        /// <summary>
        /// No exception is caught here, so a missing or malformed colors file fails the
        /// constructor. Definition load failures, by contrast, are swallowed.
        /// </summary>
        private void LoadColors(String xmlFile)
        {
            var colorSerializer = new XmlSerializer(typeof(ColorSettings));
            XmlReader reader = XmlReader.Create(xmlFile);
            ColorSettings = (ColorSettings)colorSerializer.Deserialize(reader);
            reader.Close();
        }

        #endregion


        /// <summary>
        /// Resets last used source. It is used each time when new capture source is selected from the Port Manager window.
        /// It is suppose that when new trace is opened it is important to store the last used source. 
        /// </summary>
        private void ResetLastUsedSource()
        {
            // Clears all four last-used source values, serial and socket alike.
            UISO.LastUsedSerialPort = null;
            UISO.LastUsedDebugSerialPort = null;
            UISO.LastUsedSocketAddress = null;
            UISO.LastUsedSocketPort = null;
        }

        /// <summary>
        /// A path that already points to an existing file is kept by InitializeZWaveDefinition.
        /// Otherwise the lookup chain replaces it.
        /// </summary>
        public string ZWaveDefinitionXmlFilePath { get; set; }
        public string FrameDefinitionXmlFilePath { get; set; }

        /// <summary>
        /// Can be called again after construction, for example to reload. Load failures are
        /// swallowed and leave the previous ZWaveDefinition in place. The IsSystemVersion value is
        /// then pushed to the data source service.
        /// </summary>
        public void InitializeZWaveDefinition()
        {
            if (String.IsNullOrEmpty(ZWaveDefinitionXmlFilePath) || !File.Exists(ZWaveDefinitionXmlFilePath))
            {
                var zdeXmlFilePath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Xml", ZwaveDefinitionFile));

                if (File.Exists(zdeXmlFilePath))
                {
                    ZWaveDefinitionXmlFilePath = zdeXmlFilePath;
                }
                else if (File.Exists(_zwaveAppXml))
                {
                    ZWaveDefinitionXmlFilePath = _zwaveAppXml;
                }
                else
                {
                    var defaultZwaveFilePath = RestoreFromEmbeddedResource(ZwaveDefinitionFile, _zwaveAppXml);

                    if (File.Exists(defaultZwaveFilePath))
                        ZWaveDefinitionXmlFilePath = defaultZwaveFilePath;
                }
            }


            if (!String.IsNullOrEmpty(ZWaveDefinitionXmlFilePath) && File.Exists(ZWaveDefinitionXmlFilePath))
            {
                try
                {
                    // The property named ZWaveDefinition shadows its type here, but Load resolves
                    // as a static call on the type.
                    ZWaveDefinition = ZWaveDefinition.Load(ZWaveDefinitionXmlFilePath);
                }
                catch
                {
                    // ignored
                }
            }
            // The data source service offers the test frequencies by it, so it follows a reload.
            if (DataSourceService is DataSourceService dataSourceService)
                dataSourceService.IsSystemVersion = IsSystemVersion;
        }

        /// <summary>
        /// Uses the same lookup order as the Z-Wave definition. On success, it also rebuilds the
        /// static HeaderStore.Headers table, keyed by header byte, which is shared process-wide.
        /// </summary>
        public void InitializeFrameDefinition()
        {
            if (String.IsNullOrEmpty(FrameDefinitionXmlFilePath) || !File.Exists(FrameDefinitionXmlFilePath))
            {
                var frameXmlFilePath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Xml", FrameDefinitionFile));
                if (File.Exists(frameXmlFilePath))
                {
                    FrameDefinitionXmlFilePath = frameXmlFilePath;
                }
                else if (File.Exists(_zwaveFrameXml))
                {
                    FrameDefinitionXmlFilePath = _zwaveFrameXml;
                }
                else
                {
                    var defaultZwaveFrameFilePath = RestoreFromEmbeddedResource(FrameDefinitionFile, _zwaveFrameXml);

                    if (File.Exists(defaultZwaveFrameFilePath))
                        FrameDefinitionXmlFilePath = defaultZwaveFrameFilePath;
                }
            }

            if (!String.IsNullOrEmpty(FrameDefinitionXmlFilePath) && File.Exists(FrameDefinitionXmlFilePath))
            {
                try
                {
                    FrameDefinition = FrameDefinition.Load(FrameDefinitionXmlFilePath);

                    // A fresh dictionary replaces any earlier table. If two headers share a key,
                    // Add throws and the catch leaves FrameDefinition updated but the table only
                    // partly filled.
                    HeaderStore.Headers = new Dictionary<byte, Header>();
                    foreach (var header in FrameDefinition.Header)
                    {
                        HeaderStore.Headers.Add(header.Key, header);
                    }
                }
                catch (Exception)
                {
                    //ignore
                }
            }
        }

        /// <summary>
        /// Walks up from path until path/subPath exists and returns that combined path. For path
        /// C:\a\b and subPath Xml, it checks C:\a\b\Xml, then C:\a\Xml, then C:\Xml. It returns
        /// null at the root, for an empty path, or on IO, access or argument errors.
        /// </summary>
        protected static string FindDirectory(String path, String subPath)
        {
            if (!Directory.Exists(Path.Combine(path, subPath)))
            {
                try
                {
                    return String.IsNullOrEmpty(path) || Directory.GetParent(path) is null ? null : FindDirectory(Directory.GetParent(path).FullName, subPath);
                }
                catch (IOException)
                {
                    return null;
                }
                catch (UnauthorizedAccessException)
                {
                    return null;
                }
                catch (ArgumentException)
                {
                    return null;
                }
            }

            return Path.Combine(path, subPath);
        }

        /// <summary>
        /// Looks in the referenced ZWaveZniffer assembly for the first manifest resource whose name
        /// ends with the given file name. It writes that resource's text to disk and returns the
        /// path written. When the assembly or resource is not found, it returns an empty string,
        /// which callers reject through File.Exists.
        /// </summary>
        private string RestoreFromEmbeddedResource(String embeddedResourceName, String restorePath)
        {
            string resourcePath = string.Empty;
            var xmlAssemblyName =
                Assembly.GetExecutingAssembly().GetReferencedAssemblies().FirstOrDefault(x => x.Name == "ZWaveZniffer");

            if (xmlAssemblyName != null)
            {
                Assembly xmlAssembly = Assembly.Load(xmlAssemblyName);

                var resourceName = xmlAssembly.GetManifestResourceNames().FirstOrDefault(x => x.EndsWith(embeddedResourceName));
                if (!String.IsNullOrEmpty(resourceName))
                {
                    using (var embeddedResourceStream = xmlAssembly.GetManifestResourceStream(resourceName))
                    using (var reader = new StreamReader(embeddedResourceStream))
                    {
                        var resourceText = reader.ReadToEnd();

                        // The default target is the current directory, not the program folder. A
                        // non-empty restorePath overrides it.
                        resourcePath = Path.Combine(Directory.GetCurrentDirectory(), embeddedResourceName);
                        if (!String.IsNullOrEmpty(restorePath))
                        {
                            var restoreFolder = Path.GetDirectoryName(restorePath);
                            if (!Directory.Exists(restoreFolder))
                            {
                                // Creates the missing app-data folder so that the write below does
                                // not fail.
                                Directory.CreateDirectory(restoreFolder);
                            }
                            resourcePath = restorePath;
                        }

                        // Overwrites any file already at the target path.
                        File.WriteAllText(resourcePath, resourceText);
                    }
                }
            }

            return resourcePath;
        }
    }
}
