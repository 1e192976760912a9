/*
 * Finds the sources a capture can read from and fills the data source model with them and with
 * radio frequencies. Serial ports come from the system's Plug and Play list, ordered by COM
 * number, and network devices come from UdpJLinkDiscoveryService; UpdatePorts merges either set
 * into the model's Ports and DebugPorts lists. DetectPorts and FillFrequencies probe serial ports
 * through one shared application layer, each probe with its own Zniffer client. A probe tries two
 * baud rates, reads the version and the frequency table the device reports, and turns that table
 * into RadioFrequency items. Model changes and dialogs go through the Invoke, BeginInvoke and
 * ShowDialog delegates, which must be set before these methods run; SelectRange asks for part of a
 * large trace file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZWaveZniffer.Interfaces;
using Utils;
using System.IO;
using Utils.UI;
using ZWave;
using ZWave.Enums;
using ZWave.Layers;
using ZWave.Layers.Session;
using ZWave.Layers.Transport;
using ZWave.Xml.FrameHeader;
using ZWave.ZnifferApplication;
using ZWave.ZnifferApplication.Devices;
using ZWave.ZnifferApplication.Enums;
using ZWave.ZnifferApplication.Operations;

namespace ZWaveZniffer.Services
{


    public class DataSourceService : IDataSourceService
    {
        /// <summary>
        /// One layer stack serves the service's lifetime; every probe calls CreateZniffer on it and
        /// disposes the client it gets.
        /// </summary>
        private ZnifferApplicationLayer _znifferApplicationLayer;



        public DataSourceService(IDataSourceModel dataSourceModel, IDiscoverIpDevicesModel discoverIpDevicesDialog, ISelectPartialTraceModel selectPartialTraceDialog)
        {

            _znifferApplicationLayer = new ZnifferApplicationLayer(new SessionLayer(), new ZnifferFrameLayer(null),
                new SerialPortTransportLayer {SuppressDebugOutput = false});

            DataSourceModel = dataSourceModel;
            DiscoverIpDevicesDialog = discoverIpDevicesDialog;
            SelectPartialTraceDialog = selectPartialTraceDialog;
            // Runs last, so the model's commands are bound to a service whose model and dialogs
            // are already set.
            DataSourceModel.InitializeCommands(this);
        }


        public FrameDefinition FrameDefinition { get; set; }

        public IDataSourceModel DataSourceModel { get; set; }

        public IDiscoverIpDevicesModel DiscoverIpDevicesDialog { get; set; }

        public ISelectPartialTraceModel SelectPartialTraceDialog { get; set; }

        public Func<object, DialogSettings, bool> ShowDialog { get; set; }

        public Action<Action> Invoke { get; set; }

        public Action<Action> BeginInvoke { get; set; }

        /// <summary>
        /// Known and new lists are matched by SourceName, so a port already listed keeps its object
        /// and settings. A null list clears both lists first and is then treated as empty.
        /// </summary>
        public void UpdatePorts(IEnumerable<IDataSource> ports)
        {
            Invoke.Invoke(() =>
            {
                if (ports == null)
                {
                    ports = new List<IDataSource>();
                    DataSourceModel.Ports.Clear();
                    DataSourceModel.DebugPorts.Clear();
                }
              
                //Select ports which are no longer available
                var deleted = DataSourceModel.Ports

                    .Where(x  => !ports.Any(y => y.SourceName == x.SourceName)).ToArray();
                // Ports no longer reported are removed only when the dialog returns true; with
                // ShowDialog unset or cancelled, they stay listed.
                if (deleted.Count() > 0)
                {
                    if (ShowDialog?.Invoke(new MessageBoxViewModel{HasCancel = true}, new DialogSettings
                    {
                        Title = "Z-Wave Zniffer",
                        Description = "Do you want to remove manually added ports?",
                        IsModal = true
                    }) == true)
                    {
                        foreach (var port in deleted)
                        {
                            DataSourceModel.Ports.Remove(port);
                            DataSourceModel.DebugPorts.Remove(port);
                        }
                    }
                }

                var inserted = ports
                    .Where(x => !DataSourceModel.Ports.Any(y => y.SourceName == x.SourceName)).ToArray();
                DataSourceModel.Ports.AddRange(inserted);
                // DebugPorts receives only the new serial ports, while Ports receives every new
                // source.
                DataSourceModel.DebugPorts.AddRange(inserted.Where(x=>x is SerialPortDataSource));
            });
        }


        private List<IDataSource> FillSerialPorts()
        {
            var result = new List<IDataSource>();
            // Keyed by port number, so COM3 comes before COM10, which a string sort would reverse.
            var orderedPorts = new SortedList<int, IDataSource>();
            try
            {
                List<Win32PnPEntityClass> deviceInfo = ComputerSystemHardwareHelper.GetWin32PnPEntityClassSerialPortDevices();

                if (deviceInfo != null && deviceInfo.Count > 0)
                {
                    foreach (Win32PnPEntityClass device in deviceInfo)
                    {
                        SerialPortDataSource spDataSource = new SerialPortDataSource(
                               device.SerialPortName, BaudRates.BaudRate115200)
                        {
                            Description = device.Description
                        };


                        // Only names of the form COM followed by a number are kept, in any letter
                        // case; a later device with an already seen number is dropped. Example:
                        // COM12 parses to 12 and is added once.
                        if (spDataSource.SourceName != null
                            && spDataSource.SourceName.StartsWith("COM", StringComparison.CurrentCultureIgnoreCase)
                            && spDataSource.SourceName.Length > 3
                            && int.TryParse(spDataSource.SourceName.Substring(3), out int portID)
                            && !orderedPorts.ContainsKey(portID))
                        {
                            orderedPorts.Add(portID, spDataSource);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A failure of the hardware query is only logged; ports added to the sorted list
                // before it are still returned.
                StringExt._DLOG("can't get port list from System.Management");
            }

            result.AddRange(orderedPorts.Values);

            return result;
        }

        public void CancelDetectPorts()
        {
        }

        public void DetectPorts(CancellationToken cancellationToken)
        {
            if (DataSourceModel?.Ports != null)
            {
                // Failures from ports probed in parallel are gathered here, so one port's
                // exception does not stop the others and all are reported together.
                var exceptions = new System.Collections.Concurrent.ConcurrentQueue<Exception>();

                Parallel.ForEach(DataSourceModel.Ports.Where(x => x is SerialPortDataSource), port =>
                {
                    try
                    {
                        // Version is cleared first, so a port that is skipped, busy or silent does
                        // not show a stale version.
                        port.Version = null;
                        if (!cancellationToken.IsCancellationRequested)
                        {
                            DetectPort((SerialPortDataSource)port, cancellationToken);
                        }
                    }
                    catch (Exception ex)
                    {
                        exceptions.Enqueue(ex);
                    }
                });
                if (exceptions.Count > 0)
                {
                    // Builds one message with each error on its own line, shown once on the
                    // dispatcher after every probe has finished.
                    var sb = new System.Text.StringBuilder();
                    sb.AppendLine();
                    foreach (var ex in exceptions)
                    {
                        sb.AppendLine(ex.Message);
                    }

                    Invoke.Invoke(() =>
                    {
                        ShowDialog?.Invoke(new MessageBoxViewModel(), new DialogSettings {
                            Title = "Z-Wave Zniffer",
                            Description = "Detect finished with errors: " + sb.ToString(),
                            IsModal = true
                        });
                    });
                }
            }
        }

        public void DetectPort(SerialPortDataSource port, CancellationToken cancellationToken)
        {
            // The client lives only for this probe and is disposed on every path, including
            // cancellation.
            using (var client = _znifferApplicationLayer.CreateZniffer())
            {
                if (!cancellationToken.IsCancellationRequested)
                {
                    DetectPortInner(port, client, cancellationToken);
                }
            }
        }

        /// <summary>
        /// Returns the device's API version, or Undefined when no version was read. Tries 115200
        /// baud and then 230400, asking for the version twice at each rate with a 100 ms pause
        /// between tries. The port's BaudRate is set to the rate whose connect succeeded, even if
        /// no version came back.
        /// </summary>
        private ZnifferApiVersion DetectPortInner(SerialPortDataSource port, Zniffer client, CancellationToken cancellationToken)
        {
            var result = ZnifferApiVersion.Undefined;
            GetVersionResult res = null;
            // Stays true only if neither connect returned Done; that case is then shown as a busy
            // port.
            bool isBusy = true;
          
            if (client.Connect(new SerialPortDataSource(port.SourceName, BaudRates.BaudRate115200)) == CommunicationStatuses.Done)
            {
                isBusy = false;
                res = client.GetVersion();
                if (!cancellationToken.IsCancellationRequested && !res)
                {
                    // repeat
                    Thread.Sleep(100);
                    res = client.GetVersion();
                }

                port.BaudRate = BaudRates.BaudRate115200;
            }
            if (!cancellationToken.IsCancellationRequested && !res)
            {
                // The first connection is closed before reconnecting at the higher rate.
                client.Disconnect();
                if (client.Connect(new SerialPortDataSource(port.SourceName, BaudRates.BaudRate230400)) == CommunicationStatuses.Done)
                {
                    isBusy = false;
                    res = client.GetVersion();
                    if (!cancellationToken.IsCancellationRequested && !res)
                    {
                        Thread.Sleep(100);
                        res = client.GetVersion();
                    }
                    port.BaudRate = BaudRates.BaudRate230400;
                }
            }
            if (res)
            {
                // Revision is padded to two digits: version 2 and revision 5 give 2.05.
                port.Version = res.SnifferVersion + "." + res.SnifferRevision.ToString("00");
                result = client.ApiVersion;

                RadioFrequency fres = null;
                // Ports are probed in parallel: one probe at a time fills and reads the model's table.
                lock (DataSourceModel)
                {
                    // FrequencyDictionary is the model's shared table; GetRadioFrequencies reads
                    // it back inside the same lock, so each probe's table and current frequency
                    // stay paired.
                    DataSourceModel.FrequencyDictionary = client.GetFrequencies();

                    //Change forced Frequence into Zniffer to get correct frequencies anyway
                    if (!string.IsNullOrEmpty(DataSourceModel.ForceFrequency) && DataSourceModel.FrequencyDictionary.Any(i => i.Value.Name == DataSourceModel.ForceFrequency.ToUpper()))
                    {
                        // The name is first checked in upper case and then looked up ignoring
                        // case; setting client.Frequency makes the forced code the current one.
                        // Example: ForceFrequency eu matches a device entry named EU and takes its
                        // key.
                        client.Frequency = DataSourceModel.FrequencyDictionary.FirstOrDefault(i => i.Value.Name.ToLower() == DataSourceModel.ForceFrequency.ToLower()).Key;
                    }

                    GetRadioFrequencies(out fres, client.Frequency, client.Frequencies);

                    DataSourceModel.CurrentFrequency = fres;
                }

                // The device is stopped only when it answered with a version.
                client.Stop();
            }
            else
            {
                if (isBusy)
                {
                    port.Version = "busy";
                }
            }

            return result;
        }

        /// <summary>
        /// For a serial source, probes it and rebuilds the model's frequency list; for any other
        /// source results stay null, so the list is just cleared and CurrentFrequency is kept.
        /// </summary>
        public void FillFrequencies(IDataSource dataSource, CancellationToken cancellationToken)
        {
            RadioFrequency currentRateFrequency = null;
            List<RadioFrequency> results = null;

            var port = dataSource as SerialPortDataSource;
            if (port != null)
            {
                using (var client = _znifferApplicationLayer.CreateZniffer())
                {
                    var result = DetectPortInner(port, client, cancellationToken);
                    if (result != ZnifferApiVersion.Undefined)
                    {
                        // The table is read again from the client, after the probe has already
                        // stored one in the model.
                        DataSourceModel.FrequencyDictionary = client.GetFrequencies();


                        //Change forced Frequence into Zniffer to get correct frequencies anyway
                        if (!string.IsNullOrEmpty(DataSourceModel.ForceFrequency) && DataSourceModel.FrequencyDictionary.Any(i => i.Value.Name == DataSourceModel.ForceFrequency.ToUpper()))
                        {
                            client.Frequency = DataSourceModel.FrequencyDictionary.FirstOrDefault(i => i.Value.Name.ToLower() == DataSourceModel.ForceFrequency.ToLower()).Key;
                        }




                        if (DataSourceModel.FrequencyDictionary != null)
                        {
                            foreach (var item in DataSourceModel.FrequencyDictionary)
                            {
                                if (FrameDefinition != null && FrameDefinition.FrequencyHeaders != null)
                                {
                                    // Stores 1 in FrequencyHeaders under the frequency's code when
                                    // the device reports 3 channels and 0 for any other count,
                                    // replacing any earlier entry.
                                    byte channels = 0;
                                    if (item.Value.Channels == 3)
                                        channels = 1;

                                    if (FrameDefinition.FrequencyHeaders.ContainsKey(item.Key))
                                    {
                                        FrameDefinition.FrequencyHeaders[item.Key] = channels;
                                    }
                                    else
                                    {
                                        FrameDefinition.FrequencyHeaders.Add(item.Key, channels);
                                    }
                                }

                            }
                        }


                        results = GetRadioFrequencies(out currentRateFrequency, client.Frequency, client.Frequencies);
                    }
                }
            }

            // Posted through BeginInvoke, so the model's list may change after this method has
            // returned.
            BeginInvoke.Invoke(() =>
            {
                DataSourceModel.Frequencies.Clear();
                if (results != null)
                {
                    DataSourceModel.Frequencies.AddRange(results);
                    DataSourceModel.CurrentFrequency = currentRateFrequency;
                }
            });
        }

        public bool IsSystemVersion { get; set; }


        /// <summary>
        /// Needs a non-null FrequencyDictionary. With an empty table, the list is taken from
        /// FrameDefinition, keeping codes the device listed in frequencies; otherwise a new
        /// RadioFrequency named after each device entry is made. current is the entry whose code
        /// equals currentFrequency, set even when that entry is left out of the list, or null.
        /// </summary>
        public List<RadioFrequency> GetRadioFrequencies(out RadioFrequency current, byte currentFrequency,
            byte[] frequencies)
        {
            var results = new List<RadioFrequency>();
            current = null;
            if (DataSourceModel.FrequencyDictionary.Count == 0)
            {
                foreach (var rf in FrameDefinition.RadioFrequency)
                {
                    if (rf.Code == currentFrequency)
                    {
                        current = rf;
                    }

                    if (frequencies != null && frequencies.Any(code => rf.Code == code))
                    {
                        // Names that start with TF and are longer than two characters are listed
                        // only when IsSystemVersion is true; a name of just TF is kept.
                        bool forProgrammerOnly = rf.Name != null && rf.Name.Length > 2 && rf.Name.StartsWith("TF");
                        if (IsSystemVersion || !forProgrammerOnly)
                        {
                            results.Add(rf);
                        }
                    }
                }
            }
            else
            {
                foreach (var item in DataSourceModel.FrequencyDictionary)
                {
                    var frequency = DataSourceModel.FrequencyDictionary[item.Key];
                    // Entries with a null value are left out of both the list and current.
                    if (frequency != null)
                    {
                        var rf = new RadioFrequency(item.Key) {Name = frequency.Name, Text = frequency.Name};
                        bool forProgrammerOnly = rf.Name != null && rf.Name.Length > 2 && rf.Name.StartsWith("TF");

                        if (IsSystemVersion || !forProgrammerOnly)
                        {
                            results.Add(rf);
                        }
                        if (item.Key == currentFrequency)
                        {
                            current = rf;
                        }
                    }
                }
            }
            return results;
        }

        public bool SelectRange()
        {
            bool result = false;
            // Returns true when the current file exists with extension .zlf or .zwlf, compared
            // case-sensitively, and is either small enough or has a range the user confirmed; any
            // other file returns false.
            if (DataSourceModel.CurrentFile != null && File.Exists(DataSourceModel.CurrentFile.SourceName))
            {
                var fi = new FileInfo(DataSourceModel.CurrentFile.SourceName);
                if (Path.GetExtension(DataSourceModel.CurrentFile.SourceName) == ".zlf" || Path.GetExtension(DataSourceModel.CurrentFile.SourceName) == ".zwlf")
                {
                    // The limit is 100 MiB, 104,857,600 bytes; smaller files open whole and keep
                    // their Range as it was.
                    if (fi.Length > (100 * 1024 * 1024))
                    {
                        SelectPartialTraceDialog.FileInfo = fi;
                        SelectPartialTraceDialog.PaddingPart = fi.Length;
                        SelectPartialTraceDialog.PrepareFrom();
                        SelectPartialTraceDialog.PrepareTo();

                        if (ShowDialog?.Invoke(SelectPartialTraceDialog, new DialogSettings
                        {
                            Title = "Select part",
                            Description = "Trace file is too large. Opening and filtering trace will take a lot of time. "
                                          + " It is recommended select part of the file to open. Use slider below.",
                            IsModal = true
                        }) == true)
                        {
                            // The chosen range is copied only when the dialog returns true;
                            // cancelling leaves the file's Range unchanged and the method returns
                            // false.
                            DataSourceModel.CurrentFile.Range = SelectPartialTraceDialog.Range;
                            result = true;
                        }
                    }
                    else
                    {
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Discovery runs when this is called, but Select is deferred, so each enumeration builds
        /// new MultiSocketDataSource objects on port 4901, each with the device's serial number as
        /// description, or an empty one.
        /// </summary>
        public IEnumerable<IDataSource> GetUdpJLinkDataSources()
        {
            return new UdpJLinkDiscoveryService()
                .DiscoverTcpDevices().Select(x =>
                {
                    var ipDs = new MultiSocketDataSource(x.IPAddress.ToString(), 4901);
                    ipDs.Description = x.SerialNo ?? "";
                    return ipDs;
                });
        }

        public IEnumerable<IDataSource> GetSerialPortDataSources()
        {
            return FillSerialPorts();
        }

        public IEnumerable<IDataSource> GetAllAvailableDataSources()
        {
            var udpJLinkDataSources = GetUdpJLinkDataSources();
            var serialPortDataSources = GetSerialPortDataSources();

        

            // Network sources come first, then serial ports; when either set is empty, the other
            // is returned alone.
            if (udpJLinkDataSources != null && udpJLinkDataSources.Any())
            {
                if (serialPortDataSources != null && serialPortDataSources.Any())
                {
                    return udpJLinkDataSources.Concat(serialPortDataSources);
                }
                return udpJLinkDataSources;
            }
            return serialPortDataSources;
        }

        public bool AddIPv4Port(string address, int port = 4901)
        {
     
            bool isAdded = false;
            var socketDS = new MultiSocketDataSource(address, 4901);
            socketDS.Alias = "Manually Added Socket";
            
            socketDS.IsUserDefined = true;
            
            // The socket is added only when no listed port has the same SourceId; the returned
            // flag reflects this only when Invoke runs the action before returning, as an inline
            // dispatcher does.
            Invoke.Invoke(() =>
            {
                if (!DataSourceModel.Ports
                    .Any(x =>x.SourceId==socketDS.SourceId))
                {
                    
                    DataSourceModel.Ports.Add(socketDS);
                    isAdded = true;
                }
            });
            return isAdded;
        }
    }
}
