/*
 * Drives the reflashing of a Z-Wave 500-series module through a programmer device and reports
 * progress and prompts to the UI. The constructor builds the session, frame and serial transport
 * layers and a programmer whose reset and driver prompts show modal dialogs through ShowDialog,
 * which must be set before any prompt fires. ProgramFlash takes the calibration image built from
 * embedded hex resources, pads it to 128 KB and adds a CRC. It records transmitted traffic to a
 * trace file, enters programming mode and runs either the UART or the USB flashing sequence.
 * Within a sequence a failed checked step returns its exit code at once, and the chip is then
 * reset.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Utils;
using Utils.Events;
using Utils.UI;
using Utils.UI.Enums;
using Utils.UI.Interfaces;
using Utils.UI.Logging;
using ZWave;
using ZWave.Enums;
using ZWave.Layers;
using ZWave.ProgrammerApplication;
using ZWave.ProgrammerApplication.Devices;
using ZWave.ProgrammerApplication.Enums;
using ZWave.ProgrammerApplication.Operations;
using ZWaveZniffer.Enums;
using ZWaveZniffer.Interfaces;
using ExitCodes = ZWaveZniffer.Enums.ExitCodes;

namespace ZWaveZniffer
{
    public class ProgrammerViewModel : EntityBase, IProgrammerModel
    {
        #region Fields

        /// <summary>
        /// Relative folder under the roaming application data folder where the flashing traces are
        /// kept.
        /// </summary>
        private const string Path = @"BradeFen\Z-Wave Zniffer Firmaware Upgrade Logs";
        private const int KeepFilesCount = 5;

        private bool _storageCanWrite = false;
        private StorageWriter _storageWriter;

        /// <summary>
        /// Sizes in bytes: 2 KB is the size of each USB loader image and of the low region written
        /// last in the USB sequence, and 128 KB is the full flash image.
        /// </summary>
        private const int S2Kb = 2048;
        private const int S128Kb = 131072;

        #endregion //Fields

        #region Properties

        public ILogService LogService { get; set; }
        public ProgrammerApplicationLayer ProgrammerApplicationLayer { get; set; }
        public Func<object, Utils.UI.DialogSettings, bool> ShowDialog { get; set; }

        private int _progressMaximum = 100;
        private bool? _progressVisibility = false;

        #endregion //Properties

        #region Constructors

        public ProgrammerViewModel()
        {
            // Debug.xml is looked up relative to the working directory. A missing or unreadable
            // file leaves DebugModel null, which makes IsDebugEnabled false.
            if (System.IO.File.Exists("Debug.xml"))
                this.DebugModel = DebugModelObject.Open("Debug.xml");
            // The default progress callback is set first and then replaced by OnProgress on the
            // next lines, which updates ProgressMessage, ProgressValue and ProgressMaximum alike.
            this.SetDefaultProgressCallback();
            this.ConfirmationCallback = OnConfirmation;
            this.ProgressCallback = OnProgress;
            this.ProgrammerApplicationLayer = new ProgrammerApplicationLayer(new ZWave.Layers.Session.SessionLayer(), new ProgrammerFrameLayer(), new ZWave.Layers.Transport.SerialPortTransportLayer());
            // Each of the four callbacks shows a modal prompt with its own instruction for the
            // manual reset, power cycle or driver check.
            this.CreateProgrammer(
                () =>
                {
                    OnAssertAndReset("Assert RESET_N signal (press reset button)" + Environment.NewLine + "Press OK to continue...");
                },
                () =>
                {
                    OnAssertAndReset("De-assert RESET_N signal (release reset button)" + Environment.NewLine + "Press OK to continue...");
                },
                () =>
                {
                    OnAssertAndReset("Please unplug and plug device (power cycle) and press OK.");
                },
                () =>
                {
                    OnAssertAndReset("Please check that BraviZo ZWave programming interface " + Environment.NewLine + "driver installed correctly and press OK.");
                });
        }

        private void OnProgress(string text, int current, int total)
        {
            this.ProgressMessage = text;
            this.ProgressValue = current;
            this.ProgressMaximum = total;
        }

        private bool OnConfirmation(string text, LogLevels logLevel, LogIndents indentBefore, LogIndents indentAfter)
        {
            // Returns whatever ShowDialog returns, so the confirmation succeeds only when the
            // dialog reports true.
            return this.ShowDialog(new MessageBoxViewModel(), new Utils.UI.DialogSettings()
            {
                Title = "Z-Wave Zniffer",
                Description = text,
                IsModal = true
            });
        }

        public void CreateProgrammer(Action assertResetNSignalCallback, Action deassertResetNSignalCallback, Action powerResetCallback, Action checkDriverCallback)
        {
            // A previous programmer is disposed before it is replaced, so calling this again
            // rebuilds the device and its callbacks from scratch.
            if (this.Programmer != null)
                this.Programmer.Dispose();
            this.Programmer = ProgrammerApplicationLayer.CreateProgrammer();
            this.Programmer.CommandsCount = 3;
            this.Programmer.AssertResetNSignalCallback = assertResetNSignalCallback;
            this.Programmer.DeassertResetNSignalCallback = deassertResetNSignalCallback;
            this.Programmer.PowerResetCallback = powerResetCallback;
            this.Programmer.CheckDriverCallback = checkDriverCallback;
            this._storageWriter = new StorageWriter();
            // Every chunk reported by the transport reaches TransportLayer_DataTransmitted, but it
            // is stored only while a trace file is open.
            this.ProgrammerApplicationLayer.TransportLayer.DataTransmitted += this.TransportLayer_DataTransmitted;
            var assembly = Assembly.GetExecutingAssembly();
            // Each hex resource is parsed and turned into a buffer of the given size, using
            // BLANK_VALUE: 128 KB for calibration and 2 KB for each USB loader part. A missing
            // resource gives empty text here.
            this.Programmer.CalibrationData = HexFileHelper.GetBytes(HexFileHelper.ReadIntelHexData(GetResourceTextFile(assembly, "ZW050x_calibration_en_JTCK_ref_auto.hex"), Constants.BLANK_VALUE), S128Kb, Constants.BLANK_VALUE, true);
            this.Programmer.UsbLoader1 = HexFileHelper.GetBytes(HexFileHelper.ReadIntelHexData(GetResourceTextFile(assembly, "usb_loader_part1.hex"), Constants.BLANK_VALUE), S2Kb, Constants.BLANK_VALUE, true);
            this.Programmer.UsbLoader2 = HexFileHelper.GetBytes(HexFileHelper.ReadIntelHexData(GetResourceTextFile(assembly, "usb_loader_part2.hex"), Constants.BLANK_VALUE), S2Kb, Constants.BLANK_VALUE, true);
        }

        private static string GetResourceTextFile(Assembly assembly, string resName)
        {
            // The name is matched by suffix because manifest resource names carry a namespace and
            // folder prefix. The first match wins, and a missing resource or a null stream gives
            // an empty string.
            var resourceName = assembly.GetManifestResourceNames().FirstOrDefault(x => x.EndsWith(resName));
            var result = string.Empty;
            if (resourceName != null)
            {
                using (var stream = assembly.GetManifestResourceStream(resourceName))
                    if (stream != null)
                        using (var reader = new System.IO.StreamReader(stream))
                            result = reader.ReadToEnd();
            }
            return result;
        }

        void TransportLayer_DataTransmitted(object sender, EventArgs<DataChunk> e)
        {
            // Traffic is written to the trace only while _storageCanWrite is set, so it can be
            // switched on and off without detaching the handler.
            if (this._storageCanWrite)
                this._storageWriter.Write(e.Value);
        }

        /// <summary>
        /// Starts the trace of the flashing in the upgrade logs folder, which keeps the newest
        /// KeepFilesCount traces.
        /// </summary>
        private void OpenTraceFile()
        {
            var folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Path);
            System.IO.Directory.CreateDirectory(folder);
            // Names are timestamps, so descending name order puts the newest first, and skipping
            // KeepFilesCount - 1 (4) leaves room for the new file. Example: with 7 old traces, the
            // 3 oldest are deleted and 4 are kept, and adding the new one makes 5.
            foreach (var file in new System.IO.DirectoryInfo(folder).GetFiles("*.zlf").OrderByDescending(x => x.Name).Skip(KeepFilesCount - 1))
                file.Delete();
            // The writer is opened before _storageCanWrite is set, so the event handler never
            // writes to an unopened writer.
            this._storageWriter.Open(System.IO.Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".zlf"), new StorageHeader());
            this._storageCanWrite = true;
        }

        private void CloseTraceFile()
        {
            // The flag is cleared before the writer closes, so the handler stops writing before
            // Close runs.
            this._storageCanWrite = false;
            this._storageWriter.Close();
        }

        #endregion //Constructors

        private void OnAssertAndReset(string text)
        {
            this.ShowDialog(new MessageBoxViewModel(), new Utils.UI.DialogSettings()
            {
                Title = "Z-Wave Zniffer",
                Description = text,
                IsModal = true
            });
        }

        #region IProgrammerModel Members

        public IDebugModel DebugModel { get; set; }
        /// <summary>
        /// True only when a debug model was loaded and its DebugDisabled flag is false.
        /// </summary>
        public bool IsDebugEnabled { get { return this.DebugModel != null && !this.DebugModel.DebugDisabled; } }
        private bool _isDebuging = false;
        public bool IsDebuging
        {
            get { return _isDebuging; }
            set
            {
                _isDebuging = value;
                this.RaisePropertyChanged("IsDebuging");
            }
        }

        public Func<string, LogLevels, LogIndents, LogIndents, bool> ConfirmationCallback { get; set; }
        public Action<string, int, int> ProgressCallback { get; set; }
        private void SetDefaultProgressCallback()
        {
            this.ProgressCallback = new Action<string, int, int>((text, val, max) =>
            {
                this.ProgressMessage = text;
                this.ProgressValue = val;
                this.ProgressMaximum = max;
            });
        }

        private string _progressMessage;
        public string ProgressMessage
        {
            get { return this._progressMessage; }
            set
            {
                this._progressMessage = value;
                Notify(() => ProgressMessage);
            }
        }
        private int _progressValue;
        public int ProgressValue
        {
            get { return _progressValue; }
            set
            {
                this._progressValue = value;
                Notify(() => ProgressValue);
            }
        }
        public int ProgressMaximum
        {
            get { return _progressMaximum; }
            set
            {
                this._progressMaximum = value;
                Notify(() => ProgressMaximum);
            }
        }
        public bool? ProgressVisibility
        {
            get { return _progressVisibility; }
            set
            {
                this._progressVisibility = value;
                Notify(() => ProgressVisibility);
            }
        }
        public void AnnounceProgress(string text, int current, int total)
        {
            // Nothing happens when no callback is set. The constructor installs OnProgress, which
            // copies the three values into the bindable progress properties.
            if (this.ProgressCallback != null)
                this.ProgressCallback(text, current, total);
        }

        #endregion //IProgrammerModel Members

        /// <summary>
        /// Flashes the embedded image over the transport client that already holds the module's
        /// programming port, tracing it meanwhile; without a log service the steps are logged to the
        /// console.
        /// </summary>
        public ExitCodes ProgramFlash(ITransportClient transportClient)
        {
            // A default log service is created only when none was assigned, so a service set by
            // the caller is kept.
            this.LogService = this.LogService ?? new TextLogService();
            // The image to flash is the calibration data built in CreateProgrammer, so this path
            // always writes that embedded image.
            this.ProgramFlashData = this.Programmer.CalibrationData;
            // The trace opens before Connect, so the connection traffic is recorded as well.
            this.OpenTraceFile();
            // If connecting over the given client fails, isConnected is false and
            // EnableInterfaceAndDoActionAndReset tries a serial connection by ConnectionName
            // instead.
            var result = this.ProgramFlashInner(this.Programmer.Connect(transportClient) == CommunicationStatuses.Done);
            this.CloseTraceFile();
            return result;
        }

        private ExitCodes ProgramFlashInner(bool isConnected)
        {
            // Without the firmware resource the image is blank: nothing to flash, the chip is left alone.
            if (this.ProgramFlashData.All(x => x == Constants.BLANK_VALUE))
            {
                this.LogService.LogFail("No firmware image to flash");
                return ExitCodes.ErrorCrcInvalid;
            }
            // The working buffer is exactly 128 KB. Longer images are cut at 131072 bytes, and
            // shorter ones leave the rest as zero bytes, not BLANK_VALUE.
            var dat = new byte[S128Kb];
            Array.Copy(this.ProgramFlashData, 0, dat, 0, this.ProgramFlashData.Length > S128Kb ? S128Kb : this.ProgramFlashData.Length);
            // ProgramFlashData is replaced by the padded buffer only when AddCrc32AtEnd succeeds,
            // and both flashing sequences then read that buffer.
            if (!Programmer.AddCrc32AtEnd(dat, S128Kb))
            {
                this.LogService.LogFail("CRC value in hex file is not valid");
                return ExitCodes.ErrorCrcInvalid;
            }
            else
            {
                this.ProgramFlashData = dat;
                return this.EnableInterfaceAndDoActionAndReset(isConnected);
            }
        }

        protected ExitCodes EnableInterfaceAndDoActionAndReset(bool isConnected)
        {
            var result = ExitCodes.NoError;
            // A connection already made by the caller is reused. Otherwise Connect opens the
            // serial port named by ConnectionName, and that connection is closed again at the end.
            if (isConnected || (this.Connect() == CommunicationStatuses.Done))
            {
                if (this.Programmer.EnableInterface(StartModes.EnterInterfaceOnPowerReset))
                {
                    // The device type comes from the port's source name and chooses both the
                    // flashing sequence and how the chip is reset afterwards.
                    AutoProgDeviceTypes type = SerialPortDataSource.GetAutoProgType(this.Programmer.DataSource.SourceName);
                    this.LogService.Log((type == AutoProgDeviceTypes.AutoProgDevice500Usb) ? "Detected a 500 series device using USB interface" : "Detected a 500 series device using UART interface");
                    result = this.DoActionInProgrammingMode(type);
                    if (result == ExitCodes.NoError)
                        this.LogService.Log("Done");
                    else
                    {
                        // On failure a signature byte is read before the failure is logged, and
                        // the chip is reset below whatever the result.
                        this.Programmer.ReadSignatureByte(0);
                        LogService.LogFail(result.ToString());
                    }
                    // Plain auto-programming devices are reset with ResetChip(false), and every
                    // other type uses the default overload.
                    if (type == AutoProgDeviceTypes.AutoProgDevice)
                        this.Programmer.ResetChip(false);
                    else
                        this.Programmer.ResetChip();
                }
                else
                {
                    result = ExitCodes.ErrorCantSetProgrammingMode;
                    this.LogService.LogFail("Enable Interface");
                }
                if (!isConnected)
                    this.Programmer.Disconnect();
            }
            else
            {
                result = ExitCodes.ErrorCantDetectDevice;
                this.LogService.LogFail("Incorrect or Busy Serial Port");
            }
            return result;
        }

        public CommunicationStatuses Connect()
        {
            // Without a port name no connection is attempted and PortIsNotAvailable is returned.
            return (this.ConnectionName == null)
                ? CommunicationStatuses.PortIsNotAvailable
                : this.Programmer.Connect(new SerialPortProgrammerDataSource(this.ConnectionName));
        }

        protected ExitCodes DoActionInProgrammingMode(AutoProgDeviceTypes type)
        {
            // USB devices use the two-stage loader sequence, and every other type, UART included,
            // uses the direct sequence.
            return (type == AutoProgDeviceTypes.AutoProgDevice500Usb)
                ? ProgramFlashUsb(this.ProgramFlashData, 0, 0, S128Kb)
                : ProgramFlash(this.ProgramFlashData, 0, 0, S128Kb);
        }

        public ExitCodes ProgramFlash(byte[] data, int index, int address, int length)
        {
            // The NVR and lock bits are read before the erase so the saved values can be written
            // back: the NVR before the image is written, and the lock bits only after the CRC
            // check passes.
            this.LogService.Log("Reading NVR");
            var read = this.Programmer.ReadNvr();
            if (!read)
                return ExitCodes.ErrorCantReadNvr;
            this.LogService.Log("Reading lock bits");
            var lb = this.Programmer.ReadLockBits();
            if (!lb)
                return ExitCodes.ErrorCantLockBitsRead;
            this.LogService.Log("Programming target Hex file", new LogSettings() { Level = LogLevels.Info, IndentBefore = LogIndents.None, IndentAfter = LogIndents.Level2 });
            this.LogService.Log("Erase Chip");
            var d = this.Programmer.EraseChip();
            if (!d)
                return ExitCodes.ErrorCantEraseFlash;
            // The auto-program setting is changed only when the reset signal is not held asserted.
            if (!Programmer.IsResetNSignalAsserted)
                this.Programmer.SetAPM_ClearAutoProg0();
            this.LogService.Log("Restore updated NVR");
            var d1 = this.Programmer.SetNvr(read.Value);
            if (!d1)
                return ExitCodes.ErrorCantWriteNvr;
            this.LogService.Log("Writing target Hex file to Flash code space");
            // Writes length bytes from offset 0 of data to flash address 0 and reports progress
            // through AnnounceProgress.
            var d2 = this.Programmer.WriteFlash(data, 0, 0, length, (current, total) =>
            {
                this.AnnounceProgress("bytes written", current, total);
            });
            if (!d2)
                return ExitCodes.ErrorCantWriteFlash;
            var d3 = this.Programmer.RunCrcCheck();
            // Success needs both a completed check and a CheckStateResult of 2; any other state
            // counts as a CRC failure.
            if (!d3 || (this.Programmer.CheckStateResult != 2))
                return ExitCodes.ErrorCheckCrcFailed;
            this.LogService.Log("Completed successfully");
            this.LogService.Log("Setting lock bits");
            var d5 = this.Programmer.SetLockBits(lb.Value);
            if (!d5)
                return ExitCodes.ErrorCantLockBitsSet;
            if (!Programmer.IsResetNSignalAsserted)
                this.Programmer.ClearAPM_ClearAutoProg1();
            return ExitCodes.NoError;
        }

        public ExitCodes ProgramFlashUsb(byte[] data, int index, int address, int length)
        {
            this.LogService.Log("Reading NVR");
            var read = this.Programmer.ReadNvr();
            if (!read)
                return ExitCodes.ErrorCantReadNvr;
            this.LogService.Log("Reading lock bits");
            var lb = this.Programmer.ReadLockBits();
            if (!lb)
                return ExitCodes.ErrorCantLockBitsRead;
            // The APM flag is taken from the ninth lock-bit byte before that byte is set to 0xFF.
            // The lock bits written back at the end therefore carry 0xFF there, while the loader
            // loop below still uses the original flag.
            var apmLb = Programmer.IsAPM_LB(lb.Value[8]);
            if (lb.Value.Length > 8)
                lb.Value[8] = 0xFF;

            this.LogService.Log("Programming target Hex file", new LogSettings() { Level = LogLevels.Info, IndentBefore = LogIndents.None, IndentAfter = LogIndents.Level2 });
            this.LogService.Log("Erase Chip");
            var d = this.Programmer.EraseChip();
            if (!d)
                return ExitCodes.ErrorCantEraseFlash;

            this.LogService.Log("Restore updated NVR");
            var d1 = this.Programmer.SetNvr(read.Value);
            if (!d1)
                return ExitCodes.ErrorCantWriteNvr;

            this.LogService.Log("Writing target Hex file to Flash code space");
            // Stage one writes loader part 1 at address 0 and reads it back. Any difference stops
            // the sequence with ErrorCantCompareFlash before anything else is written.
            var d2 = this.Programmer.WriteFlash(this.Programmer.UsbLoader1, 0, 0, this.Programmer.UsbLoader1.Length);
            if (!d2)
                return ExitCodes.ErrorCantWriteFlash;
            var d3 = this.Programmer.ReadFlash(0, this.Programmer.UsbLoader1.Length);
            if (!d3)
                return ExitCodes.ErrorCantReadFlash;
            if (!Tools.ByteArrayEquals(this.Programmer.UsbLoader1, d3.Value))
                return ExitCodes.ErrorCantCompareFlash;

            // Up to three tries write loader part 2 and restart the chip. The loop stops as soon
            // as the port identifies as a 700-series USB device, and after three tries without
            // that the sequence continues anyway.
            for (int i = 0; i < 3; i++)
            {
                var d4 = this.Programmer.WriteFlash(this.Programmer.UsbLoader2, 0, 0, this.Programmer.UsbLoader2.Length);
                if (!d4)
                    return ExitCodes.ErrorCantWriteFlash;
                // With the APM lock bit set, the chip is restarted by a power reset, so the
                // connection is closed first and reopened after; otherwise a chip reset is used.
                if (apmLb)
                {
                    this.Programmer.Disconnect();
                    this.Programmer.PowerReset();
                    this.Programmer.Connect();
                }
                else
                    this.Programmer.ResetChip(false);
                if (SerialPortDataSource.GetAutoProgType(this.Programmer.DataSource.SourceName) == AutoProgDeviceTypes.AutoProgDevice700Usb)
                    break;
            }
            // Bytes 0x500 to 0x507 (8 bytes) are left out of the later writes of the low 2 KB, so
            // non-blank data there is only reported as a warning.
            var skippedBytes = new byte[8];
            Array.Copy(data, 0x500, skippedBytes, 0, 8);
            if (skippedBytes.Any(t => t != 0xFF))
                this.LogService.LogWarning(Utils.Tools.FormatStr("Data at 0x500...0x507 is not empty: {0}", Utils.Tools.GetHex(skippedBytes)));
            // Writes everything above the first 2 KB: with a length of 131072 that is 129024 bytes
            // from offset 2048. Progress is reported against 131072, so the count ends near 129024
            // before the low region is written.
            var d5 = this.Programmer.WriteFlash(data, S2Kb, S2Kb, length - S2Kb, (current, total) =>
            {
                this.AnnounceProgress("bytes written", current, S128Kb);
            });
            if (!d5)
                return ExitCodes.ErrorCantWriteFlash;

            // Up to three rounds switch to the basic software APM, wait one second and try to
            // connect up to ten times. No connection ends the sequence with ErrorCantDetectDevice,
            // and a port that identifies as 500-series USB ends the rounds early.
            for (int i = 0; i < 3; i++)
            {
                this.Programmer.EnableBasicSoftwareAPM();
                System.Threading.Thread.Sleep(1000);
                var result = false;
                for (int t = 0; t < 10; t++)
                {
                    result = this.Programmer.Connect() == CommunicationStatuses.Done;
                    if (result)
                        break;
                }
                if (!result)
                    return ExitCodes.ErrorCantDetectDevice;
                if (SerialPortDataSource.GetAutoProgType(this.Programmer.DataSource.SourceName) == AutoProgDeviceTypes.AutoProgDevice500Usb)
                    break;
            }

            var d6 = this.Programmer.EnableInterface(StartModes.EnterInterfaceWithBasicSoftwareAPM);
            if (!d6)
                return ExitCodes.ErrorCantSetProgrammingMode;

            var d1b = this.Programmer.SetAPM_ClearAutoProg0();
            if (!d1b)
                return ExitCodes.ErrorCantLockBitsSet;
            // Only sector 0 is erased, so the rest of flash keeps the data written above.
            var d2b = this.Programmer.EraseSector(0);
            if (!d2b)
                return ExitCodes.ErrorCantEraseFlash;
            // The low 2 KB is written in two parts around the 8 skipped bytes: 0x500 (1280) bytes
            // from offset 0, then 760 bytes from 0x508, since 2048 - 1288 = 760. Both parts add
            // 129024 to their progress so it continues from the earlier count.
            var d3b = this.Programmer.WriteFlash(data, 0, 0, 0x500, (current, total) =>
            {
                this.AnnounceProgress("bytes written", current + S128Kb - S2Kb, S128Kb);
            });
            if (!d3b)
                return ExitCodes.ErrorCantWriteFlash;
            var d4b = this.Programmer.WriteFlash(data, 0x508, 0x508, S2Kb - 0x508, (current, total) =>
            {
                this.AnnounceProgress("bytes written", current + S128Kb - S2Kb, S128Kb);
            });
            if (!d4b)
                return ExitCodes.ErrorCantWriteFlash;
            var d5b = this.Programmer.RunCrcCheck();
            if (!d5b || (this.Programmer.CheckStateResult != 2))
                return ExitCodes.ErrorCheckCrcFailed;
            this.LogService.Log("Completed successfully");
            this.LogService.Log("Setting lock bits");
            // Writes back the lock bits read at the start, with the ninth byte already set to
            // 0xFF.
            var d7 = this.Programmer.SetLockBits(lb.Value);
            if (!d7)
                return ExitCodes.ErrorCantLockBitsSet;
            var d8 = this.Programmer.ClearAPM_ClearAutoProg1();
            if (!d8)
                return ExitCodes.ErrorCantLockBitsSet;
            return ExitCodes.NoError;
        }

        /// <summary>
        /// Replacing the programmer raises a notification; CreateProgrammer sets it and disposes
        /// the previous one.
        /// </summary>
        public Programmer Programmer { get { return this._programmer; } set { this._programmer = value; Notify(() => Programmer); } }
        private Programmer _programmer = null;
        public string ConnectionName { get { return this._connectionName; } set { this._connectionName = value; RaisePropertyChanged("ConnectionName"); } }
        private string _connectionName = null;
        public byte[] ProgramFlashData { get { return this._programFlashData; } set { this._programFlashData = value; Notify(() => ProgramFlashData); } }
        private byte[] _programFlashData = null;
    }
}
