/*
 * Starts and stops the WPF sniffer application. At startup it prunes old temp logs, opens a fresh
 * log, restores saved window and UI state, builds the AppZnifferContainer with a dialog callback,
 * and shows the main window. Once the window loads, it reads command-line arguments, picks a data
 * source and may start capturing. The UIStatusObject in _uiso is shared throughout: it is read
 * from application settings as XML at startup, updated as the window closes and written back on
 * exit. Dialog requests from the container go through OpenDialogWindow, and unhandled exceptions
 * are written to the temp log before being shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Xml.Serialization;
using Utils;
using Utils.UI;
using ZWave;
using ZWave.Layers;
using ZWaveZniffer;
using ZWaveZniffer.Commands;
using ZWaveZniffer.Interfaces;
using ZWaveZniffer.Services;
using ZWaveZnifferUI.Models;
using ZWaveZnifferUI.ViewModels;


namespace ZWaveZnifferUI
{
    public partial class App : Application
    {
        /// <summary>
        /// Container of sniffer services and data-source models; it is also the DataContext of the
        /// main window, and its dialog callback is wired to OpenDialogWindow.
        /// </summary>
        private AppZnifferContainer _zc;
        /// <summary>
        /// Persisted UI state (window size, last used ports, frequency, capture settings),
        /// deserialized in OnStartup and serialized back in OnExit.
        /// </summary>
        private UIStatusObject _uiso;
        private MainWindow _window;
        /// <summary>
        /// One shared serializer for UIStatusObject, used by both DeserializeUISettings and
        /// SerializeUISettings.
        /// </summary>
        private static readonly XmlSerializer UIStatusSerializer = new XmlSerializer(typeof(UIStatusObject));
        /// <summary>
        /// Append-mode, auto-flushed temp log for unhandled exceptions; it stays null if it could
        /// not be created in OnStartup.
        /// </summary>
        private StreamWriter _log;
        protected override void OnExit(ExitEventArgs e)
        {
            // When _uiso is null, default state is stored, so the setting always receives a
            // serialized object.
            ZWaveZnifferUI.Properties.Settings.Default.UIStatusObject =
                SerializeUISettings(_uiso ?? new UIStatusObject());
            // Failures while saving settings or closing the log are swallowed so that base.OnExit
            // still runs.
            try
            {
                ZWaveZnifferUI.Properties.Settings.Default.Save();
                if (_log != null) _log.Close();
            }
            catch (Exception) { }
            base.OnExit(e);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                // Deletes earlier current and previous logs whose last access is more than three
                // days old; a file that is locked or forbidden is skipped rather than stopping
                // startup.
                foreach (var mask in new[] { "znf_curr*.log", "znf_prev*.log" })
                {
                    foreach (var fl in Directory.GetFiles(Path.GetTempPath(), mask))
                    {
                        FileInfo fileInfo = new FileInfo(fl);
                        if (fileInfo.LastAccessTime < DateTime.Now.AddDays(-3))
                        {
                            try { fileInfo.Delete(); }
                            catch (IOException) { }
                            catch (System.Security.SecurityException) { }
                            catch (UnauthorizedAccessException) { }
                        }
                    }
                }
                // Picks the first free name: znf_curr.log, then znf_curr_1.log, znf_curr_2.log and
                // so on, so a second running instance gets its own log.
                int i = 0;
                string fileName = Path.Combine(Path.GetTempPath(), "znf_curr.log");
                while (File.Exists(fileName))
                {
                    fileName = Path.Combine(Path.GetTempPath(), string.Format("znf_curr_{0}.log", ++i));
                }
                _log = new StreamWriter(fileName, true) { AutoFlush = true };
            }
            catch (Exception) { }
            // Subscribed before the window is created, so exceptions raised while the UI is built
            // are also logged.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            base.OnStartup(e);
            _window = new MainWindow();
            _window.Closing += Window_Closing;
            _window.Loaded += Window_Loaded;
            // Closing the main window ends the application even if non-modal dialog windows are
            // still open.
            Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
            // State must be restored before the container is built, because the container is given
            // _uiso.
            _uiso = DeserializeUISettings(ZWaveZnifferUI.Properties.Settings.Default.UIStatusObject);
            // The dialog callback may be called from worker threads; in that case it is marshalled
            // to the UI thread with Dispatcher.Invoke, and the caller blocks until the dialog
            // returns.
            _zc = new AppZnifferContainer(_uiso, (dialog, settings) =>
            {
                if (!Dispatcher.CheckAccess())
                {
                    return Dispatcher.Invoke(() => OpenDialogWindow(dialog, settings));
                }
                return OpenDialogWindow(dialog, settings);
            });
            _window.Width = _uiso.Width;
            _window.Height = _uiso.Height;
            _window.DataContext = _zc;
            _window.Show();
        }

        /// <summary>
        /// Turns the XML text from application settings back into a UIStatusObject; any
        /// deserialization error yields a default object, so the caller never gets null.
        /// </summary>
        public UIStatusObject DeserializeUISettings(string uiSettings)
        {
            UIStatusObject uiStatus = null;
            StringReader reader = new StringReader(uiSettings);
            try { uiStatus = (UIStatusObject)UIStatusSerializer.Deserialize(reader); } catch (Exception) { }
            finally { reader.Close(); }
            uiStatus = uiStatus ?? new UIStatusObject();
            return uiStatus;
        }
        /// <summary>
        /// Writes the state as XML into an in-memory string; serialization errors are swallowed, so
        /// a string is always returned.
        /// </summary>
        public string SerializeUISettings(UIStatusObject uiStatus)
        {
            StringBuilder builder = new StringBuilder();
            StringWriter writer = new StringWriter(builder);
            try { UIStatusSerializer.Serialize(writer, uiStatus); } catch (Exception) { }
            finally { writer.Close(); }
            return builder.ToString();
        }
        /// <summary>
        /// Writes the exception to the temp log; when _log is null the write throws inside the try
        /// and is ignored. A terminating exception is shown with an exit notice and sent to _DLOG,
        /// except that for an ObjectDisposedException the current thread is suspended instead of
        /// showing a box. A non-terminating one is only shown.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                _log.WriteLine();
                _log.WriteLine("CurrentDomain_UnhandledException");
                _log.WriteLine(Tools.CurrentDateTime.ToString(CultureInfo.InvariantCulture));
                _log.WriteLine();
                _log.WriteLine(e.ExceptionObject.ToString());
            }
            catch (Exception) { }
            if (e.IsTerminating)
            {
                string msg = e.ExceptionObject.ToString();
                string m = "Exception occurred. Program will exit." + Environment.NewLine + Environment.NewLine + msg;
                m._DLOG();
                if (msg.StartsWith("System.ObjectDisposedException"))
                    Thread.CurrentThread.Suspend();
                else MessageBox.Show(m);
            }
            else MessageBox.Show(e.ExceptionObject.ToString());
        }

        /// <summary>
        /// Routes a dialog request by the type of its view model: open and save models go to
        /// WinForms file dialogs, and every other model goes to DialogWindow. Popups only show a
        /// notice and return false, and a null dialog result also becomes false.
        /// </summary>
        private bool OpenDialogWindow(object dialog, DialogSettings settings)
        {
            bool? dialogResult = false;
            if (settings.IsPopup)
            {
                MessageBox.Show("Dialog Popups not implemented");
            }
            else if (dialog is OpenFileDialogViewModel)
            {
                dialogResult = OpenFileDialog((OpenFileDialogViewModel)dialog, settings);
            }
            else if (dialog is SaveFileDialogViewModel)
            {
                dialogResult = SaveFileDialog((SaveFileDialogViewModel)dialog, settings);
            }
            else
            {
                dialogResult = AppDialog(dialog, settings);
            }
            return dialogResult.GetValueOrDefault();
        }

        /// <summary>
        /// Wraps the model in DialogVMBase and shows it in a DialogWindow. A modal dialog blocks in
        /// ShowDialog and returns its result. A non-modal dialog is shown and returns true at once;
        /// closing it later does not report a result.
        /// </summary>
        private bool? AppDialog(object dialog, DialogSettings settings)
        {
            bool? result = false;
            var dialogModel = new DialogVMBase(dialog, settings);
            var dialogView = new DialogWindow() { DataContext = dialogModel, Topmost = dialogModel.Settings.IsTopmost };
            // A topmost dialog is owned by the main window so that it stays above it and closes
            // with it.
            if (dialogView.Topmost)
            {
                dialogView.Owner = _window;
            }
            // A fixed-size dialog sizes itself to its content and stretches that content to fill
            // the window.
            if (!dialogModel.Settings.IsResizable)
            {
                dialogView.ResizeMode = ResizeMode.NoResize;
                dialogView.SizeToContent = SizeToContent.WidthAndHeight;
                dialogView.VerticalContentAlignment = VerticalAlignment.Stretch;
                dialogView.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            }
            if (dialogModel.Settings.IsModal)
            {
                dialogView.Owner = _window;
                dialogView.ShowInTaskbar = false;
                // The model's Close delegate sets DialogResult to true before closing, so a close
                // requested by the model makes ShowDialog return true; closing the window by other
                // means gives false or null.
                if (dialog is IDialogModel) (dialog as IDialogModel).Close = () => { dialogView.DialogResult = true; dialogView.Close(); }; 
                result = dialogView.ShowDialog();
            }
            else
            {
                dialogView.ShowInTaskbar = true;
                dialogView.Show();
                // Assigned after Show, because Show returns immediately for a non-modal window.
                if (dialog is IDialogModel) (dialog as IDialogModel).Close = () => { dialogView.Close(); }; 
                result = true;
            }
            dialogView.Focus();
            return result;
        }
        /// <summary>
        /// Shows a WinForms save dialog prefilled from the model. For example, a FileName of
        /// dir\trace.zlf opens in dir with trace.zlf filled in. On OK the chosen path is written
        /// back to the model and the result is true. An IOException is reported in a modal message
        /// box and the result stays false.
        /// </summary>
        private bool? SaveFileDialog(SaveFileDialogViewModel dialog, DialogSettings settings)
        {
            bool? result = false;
            var dlg = new System.Windows.Forms.SaveFileDialog();
            dlg.Filter = dialog.Filter;
            if (!string.IsNullOrEmpty(dialog.FileName))
            {
                dlg.InitialDirectory = Path.GetDirectoryName(dialog.FileName);
                dlg.FileName = Path.GetFileName(dialog.FileName);
            }
            try
            {
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    dialog.FileName = dlg.FileName;
                    result = true;
                }
            }
            catch (IOException e)
            {
                OpenDialogWindow(new MessageBoxViewModel() { HasCancel = false }, new DialogSettings()
                {
                    Title = "Z-Wave Zniffer",
                    Description = e.Message,
                    IsModal = true
                });
            }
            return result;
        }
        /// <summary>
        /// Same flow as SaveFileDialog but with an open dialog: prefill from the model, write the
        /// chosen path back on OK, and report an IOException in a modal message box.
        /// </summary>
        private bool? OpenFileDialog(OpenFileDialogViewModel dialog, DialogSettings settings)
        {
            bool? result = false;
            var dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.Filter = dialog.Filter;
            if (!string.IsNullOrEmpty(dialog.FileName))
            {
                dlg.InitialDirectory = Path.GetDirectoryName(dialog.FileName);
                dlg.FileName = Path.GetFileName(dialog.FileName);
            }
            try
            {
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    dialog.FileName = dlg.FileName;
                    result = true;
                }
            }
            catch (IOException e)
            {
                OpenDialogWindow(new MessageBoxViewModel() { HasCancel = false }, new DialogSettings()
                {
                    Title = "Z-Wave Zniffer",
                    Description = e.Message,
                    IsModal = true
                });
            }
            return result;
        }

        /// <summary>
        /// Looks up a serial port source whose name matches case-insensitively and probes it
        /// synchronously, without cancellation. It becomes CurrentPort only if the probe left a
        /// Version that is not null and not "busy". A null or empty name, an unknown name or a
        /// failed probe returns false and leaves CurrentPort unchanged.
        /// </summary>
        private bool DetectPort(string portName)
        {
            if (string.IsNullOrEmpty(portName)) return false;
            var port = _zc.DataSourceModel.Ports.FirstOrDefault(i => i.SourceName.ToLower() == portName.ToLower() && i is SerialPortDataSource);
            if (port != null)
            {
                ((DataSourceService)_zc.DataSourceService).DetectPort(port as SerialPortDataSource, default(CancellationToken));
                if (port.Version != null && port.Version != "busy")
                {
                    _zc.DataSourceModel.CurrentPort = port;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs port detection in the background; when it finishes, asks the user to choose if more
        /// than one usable port was found, otherwise takes the usable port, or with none the first
        /// listed port.
        /// </summary>
        private void RunDetectWithPortSelection()
        {
            // Handles the end of detection on the UI thread. An existing CurrentPort is kept. With
            // two or more usable ports, a modal chooser is shown and CurrentPort is set only if
            // the user confirms. With one usable port it is chosen. With none, the first listed
            // port is chosen, or null if the list is empty.
            var detectCmd = ((DataSourceModel)_zc.DataSourceModel).DetectPortsCommand;
            // Declared as null first so that the lambda can refer to itself and unsubscribe after
            // its first run; without this a later detection would run the selection again.
            Action onDetectCompleted = null;
            onDetectCompleted = () =>
            {
                Dispatcher.Invoke(() =>
                {
                    if (_zc.DataSourceModel.CurrentPort == null)
                    {
                        // The query is evaluated again by Count, First and FirstOrDefault, each
                        // time against the current port list.
                        var availablePorts = _zc.DataSourceModel.Ports.Where(i => i.Version != null && i.Version != "busy");
                        if (availablePorts.Count() > 1)
                        {
                            var choiceVm = new ChoicePortViewModel()
                            {
                                Ports = availablePorts,
                                SelectedPort = availablePorts.First() as SerialPortDataSource
                            };

                            if (_zc._showDialog(choiceVm, new DialogSettings
                            {
                                Title = "Select port",
                                Description = "Select zniffer port to connect.",
                                IsModal = true
                            }))
                            {
                                _zc.DataSourceModel.CurrentPort = choiceVm.SelectedPort;
                            }
                        }
                        else
                        {
                            _zc.DataSourceModel.CurrentPort = availablePorts.FirstOrDefault() ?? _zc.DataSourceModel.Ports.FirstOrDefault();
                        }
                    }
                });
                detectCmd.OnCompleted -= onDetectCompleted;
            };
            detectCmd.OnCompleted += onDetectCompleted;
            new CommandRunner().ExecuteAsync(detectCmd, null);
        }

        /// <summary>
        /// Applies command-line options after the window has loaded: c forces a port, f forces a
        /// frequency, a sets the auto-capture block size, and t (or the NULL_KEY value) gives a
        /// trace path. A path to an existing file opens that file; otherwise it becomes the storage
        /// path.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Skip(1) drops the executable path that GetCommandLineArgs places first.
            var args = new CommandLineParser(Environment.GetCommandLineArgs().Skip(1).ToArray());
            string nullKey = args.HasArgument("NULL_KEY") ? args.GetArgumentString("NULL_KEY") : null;
            _zc.DataSourceModel.ForcePort = args.HasArgument("c") ? args.GetArgumentString("c") : null; // target port 
            _zc.DataSourceModel.ForceFrequency = args.HasArgument("f") ? args.GetArgumentString("f") : null; // force frequency
            string blockSize = args.HasArgument("a") ? args.GetArgumentString("a") : null; // auto-capture to block size
            string tracePath = args.HasArgument("t") ? args.GetArgumentString("t") : nullKey;
            bool isZnifferFile = !string.IsNullOrEmpty(tracePath) && File.Exists(tracePath);

            // The port list must be filled before any lookup below, because every port choice
            // searches DataSourceModel.Ports.
            _zc.DataSourceService.UpdatePorts(_zc.DataSourceService.GetAllAvailableDataSources());
            if (!string.IsNullOrEmpty(_uiso.ManuallyAddedIPAddresses))
            {
                // Splits on semicolons and spaces and drops empty pieces, so "a;;b c" gives a, b
                // and c; only pieces that parse as IPv4 are added, each on port 4901.
                var ips = _uiso.ManuallyAddedIPAddresses.Split(';', ' ').Where(s => !string.IsNullOrEmpty(s));
                foreach (var ip in ips)
                {
                    System.Net.IPAddress ipAddress;
                    if (Tools.TryParseIPv4(ip, out ipAddress))
                    {
                        _zc.DataSourceService.AddIPv4Port(ip, 4901);
                    }
                }
            }
            if (_zc.DataSourceModel.Ports != null)
            {
                System.Net.IPAddress ipAddress;
                // A forced port that parses as IPv4 is added as a socket source and selected; any
                // other forced value is treated as a serial port name and probed.
                if (Tools.TryParseIPv4(_zc.DataSourceModel.ForcePort, out ipAddress))
                {
                    _zc.DataSourceService.AddIPv4Port(_zc.DataSourceModel.ForcePort, 4901);
                    var selectedPort = _zc.DataSourceModel.Ports.FirstOrDefault(i => i.SourceName == _zc.DataSourceModel.ForcePort && i is MultiSocketDataSource);
                    if (selectedPort != null)
                    {
                        _zc.DataSourceModel.CurrentPort = selectedPort;
                    }
                }
                else
                {
                    DetectPort(_zc.DataSourceModel.ForcePort);
                }
                // Fallback order when no forced port was resolved: first the last used serial
                // port, then the last used socket address. A matching socket source replaces a
                // serial port found in the step before.
                if (_zc.DataSourceModel.CurrentPort == null)
                {
                    DetectPort(_uiso.LastUsedSerialPort);
                    if (!string.IsNullOrEmpty(_uiso.LastUsedSocketAddress))
                    {
                        var selectedPort = _zc.DataSourceModel.Ports.FirstOrDefault(i => i.SourceName == _uiso.LastUsedSocketAddress && i is MultiSocketDataSource);
                        if (selectedPort != null)
                        {
                            _zc.DataSourceModel.CurrentPort = selectedPort;
                        }
                    }
                }

                // Background detection runs only when no trace file is opened and no port has been
                // resolved yet; it finishes after this method returns.
                if (!isZnifferFile && _zc.DataSourceModel.CurrentPort == null)
                {
                    RunDetectWithPortSelection();
                }
                _zc.DataSourceModel.CurrentDebugPort = _zc.DataSourceModel.Ports.FirstOrDefault(i => i.SourceName == _uiso.LastUsedDebugSerialPort);
                _zc.DataSourceModel.LastUsedFrequency = _uiso.LastUsedFrequency;
                if (!string.IsNullOrEmpty(_zc.DataSourceModel.ForceFrequency))
                {
                    // Matches the forced frequency by name, ignoring case. A FirstOrDefault with
                    // no match returns a pair whose Value is null, which leaves LastUsedFrequency
                    // at its saved value.
                    var fe = _zc.DataSourceModel.FrequencyDictionary.FirstOrDefault(i => i.Value.Name.ToLower() == _zc.DataSourceModel.ForceFrequency.ToLower());
                    if (fe.Value != null)
                    {
                        _zc.DataSourceModel.LastUsedFrequency = fe.Key;
                    }
                }
            }
            _uiso.CaptureSettings = _uiso.CaptureSettings ?? new CaptureSettings();
            // Auto-capture is turned off on every start and is turned on again only by the a
            // option below.
            _uiso.CaptureSettings.IsEnabled = false;
            if (isZnifferFile)
            {
                // A file whose header cannot be read is rejected with a message, and nothing is
                // started.
                if (StorageReader.OpenHeader(tracePath) == null)
                {
                    OpenDialogWindow(new MessageBoxViewModel() { HasCancel = false }, new DialogSettings()
                    {
                        Title = "Z-Wave Zniffer",
                        Description = "Not a Zniffer trace file.",
                        IsModal = true
                    });
                    return;
                }
                _zc.DataSourceModel.CurrentFile = new FileDataSource(tracePath);
                // Capture from the file starts only if SelectRange returns true.
                if (_zc.DataSourceService.SelectRange())
                {
                    new CommandRunner().ExecuteAsync(_zc.StartCommand, null);
                }
            }
            else if (!string.IsNullOrEmpty(_zc.DataSourceModel.ForcePort) && _zc.DataSourceModel.CurrentPort != null)
            {
                if (!string.IsNullOrEmpty(tracePath))
                {
                    _zc.DataSourceModel.StoragePath = tracePath;
                }
                int keep;
                if (!string.IsNullOrEmpty(blockSize) && int.TryParse(blockSize, out keep))
                {
                    // Block sizes below 10 are raised to 10: "5" becomes 10, while "50" stays 50;
                    // a value that is not numeric leaves auto-capture off.
                    keep = keep < 10 ? 10 : keep;
                    _uiso.CaptureSettings.IsEnabled = true;
                    _uiso.CaptureSettings.BlockSize = keep;
                    _uiso.CaptureSettings.FileName = _zc.DataSourceModel.StoragePath;
                }

                // This handler already runs on the UI thread, so the delegate runs at once, and
                // the one-second sleep holds the window before the start command is queued.
                Dispatcher.Invoke(() =>
                {
                    Thread.Sleep(1000);
                    new CommandRunner().ExecuteAsync(_zc.StartCommand, null); // autostart
                });
            }
        }
        /// <summary>
        /// Stores the window size first, so it is kept even if closing is cancelled. For each
        /// service with unsaved data the user must confirm; Cancel stops the close and ends the
        /// loop. Each confirmed service is given a busy message and disposed through a
        /// CommandReference, which runs the command asynchronously.
        /// </summary>
        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _uiso.Width = (int)_window.Width;
            _uiso.Height = (int)_window.Height;
            var keys = _zc.GetKeys();
            foreach (var key in keys)
            {
                IZnifferService zs = _zc.Get(key);
                if (zs.ZnifferModel.HasUnsavedData)
                {
                    if (MessageBox.Show("The current log has not been saved." + Environment.NewLine + "Are you sure you want to clear the current log?", "Z-Wave Zniffer", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                new CommandReference()
                {
                    Command = new CommandBase((param, ct) =>
                    {
                        zs.ZnifferModel.BusyMessage = "Closing…";
                        _zc.DisposeAndRemove(key);
                    })   
                }.Execute(null);
            }
        }
        /// <summary>
        /// Writes the exception to the log when one exists and always marks it handled, so the
        /// application keeps running. An ArgumentOutOfRangeException is only sent to _DLOG; any
        /// other exception is shown in a message box.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                if (_log != null)
                {
                    _log.WriteLine();
                    _log.WriteLine("Application_DispatcherUnhandledException");
                    _log.WriteLine(Tools.CurrentDateTime.ToString(CultureInfo.InvariantCulture));
                    _log.WriteLine();
                    _log.WriteLine(e.Exception.ToString());
                }
            }
            catch (Exception) { }
            if (e.Exception != null && e.Exception is ArgumentOutOfRangeException)
            {
                e.Handled = true;
                string.Format("{0}", e.Exception)._DLOG();
            }
            else
            {
                e.Handled = true;
                MessageBox.Show("Dispatcher Exception:" + Environment.NewLine + e.Exception?.ToString()); 
            }
        }
    }
}
