/*
 * Runs a live capture from a Zniffer module on a serial port, with an optional debug serial port
 * whose text frames join the trace. Start opens the storage file, builds fresh Zniffer and text
 * device stacks, and hooks both transports so every raw chunk is written to storage, splitting
 * files when the capture settings' time or size limit is passed. StartZniffer may offer a firmware
 * update, connects and checks the module, may raise the baud rate, sets the frequency and starts
 * listening. Pause and Stop both disconnect the devices; only Stop re-enables port and frequency
 * choices.
 */
using System;
using System.Text;
using System.Threading;
using Utils;
using Utils.UI;
using ZWave;
using ZWave.Devices;
using ZWave.Enums;
using ZWave.Layers;
using ZWave.Layers.Session;
using ZWave.Layers.Transport;
using ZWave.TextApplication;
using ZWave.ZnifferApplication;
using ZWave.ZnifferApplication.Devices;
using ZWave.ZnifferApplication.Enums;
using ZWave.ZnifferApplication.Operations;

namespace ZWaveZniffer.Services
{
  public class SerialZnifferService : ZnifferService
  {
    public Zniffer Zniffer { get; set; }

    public ZnifferApplicationLayer ZnifferApplicationLayer { get; set; }

    public StorageWriter StorageWriter { get; set; }

    public TextApplicationLayer TextApplicationLayer { get; set; }

    /// <summary>
    /// Its frames are added to the trace as Serial items.
    /// </summary>
    public TextDevice TextDevice { get; set; }

    public SerialZnifferService()
    {
    }

    public override void ResetParser()
    {
      this.Zniffer.FrameClient.ResetParser();
    }

    /// <summary>
    /// Differs from Stop only in the Paused state, which keeps the port and frequency choices
    /// disabled and makes the next Start keep writing the storage file already open.
    /// </summary>
    public override void Pause()
    {
      this.Zniffer.Stop();
      this.Zniffer.Disconnect();
      this.TextDevice.Disconnect();

      this.ZnifferModel.State = AppDocumentStates.Paused;
      this.ZnifferModel.IsPortsEnabled = false;
      this.ZnifferModel.IsFreqsEnabled = false;
    }

    public override void Stop()
    {
      this.Zniffer.Stop();
      this.Zniffer.Disconnect();
      this.TextDevice.Disconnect();

      this.ZnifferModel.State = AppDocumentStates.Stopped;
      this.ZnifferModel.IsPortsEnabled = true;
      this.ZnifferModel.IsFreqsEnabled = true;
    }

    public override void Start(System.Threading.CancellationToken cancellationToken)
    {
      base.Start(cancellationToken);

      if (this.StorageWriter == null)
        this.StorageWriter = new StorageWriter();

      // The storage file is opened before any port is connected, so the first chunk written
      // already has somewhere to go; a paused capture goes on in the file it has open.
      if (this.ZnifferModel.State != AppDocumentStates.Paused)
        this.StorageWriter.Open(this.ZnifferModel.StoragePath, this.ZnifferModel.StorageHeader);

      // zniffer; the devices of an earlier start are released first
      this.Zniffer?.Dispose();
      this.TextDevice?.Dispose();
      // The stack is session, Zniffer frame and serial transport layers built from
      // FrameDefinition; decoded items reach ProcessFrameReceived through ListenData.
      this.ZnifferApplicationLayer = new ZnifferApplicationLayer(new SessionLayer(), new ZnifferFrameLayer(this.FrameDefinition), new SerialPortTransportLayer() { SuppressDebugOutput = true });
      this.Zniffer = this.ZnifferApplicationLayer.CreateZniffer();
      this.Zniffer.SessionClient.AddSubstituteManager(new TransportServiceManager());
      this.Zniffer.ListenData(new ListenDataOperation.DataItemCallbackDelegate(this.ProcessFrameReceived));
      this.ZnifferApplicationLayer.TransportLayer.DataTransmitted += TransportLayer_DataReceivedOrSent;

      // text device
      this.TextApplicationLayer = new TextApplicationLayer(new SessionLayer(), new TextFrameLayer(), new SerialPortTransportLayer() { SuppressDebugOutput = false });
      // This stack leaves debug output on, and its frame layer's FrameTransmitted event feeds
      // FrameClient_FrameReceived.
      this.TextDevice = TextApplicationLayer.CreateTextDevice();
      this.TextApplicationLayer.TransportLayer.DataTransmitted += TransportLayer_DataReceivedOrSent;
      this.TextApplicationLayer.FrameLayer.FrameTransmitted += FrameClient_FrameReceived;

      // Set before StartZniffer and reverted to Stopped if it fails; the trace is refreshed either
      // way.
      this.ZnifferModel.State = AppDocumentStates.Started;
      this.ZnifferModel.IsPortsEnabled = false;
      this.ZnifferModel.IsFreqsEnabled = false;

      if (!this.StartZniffer())
      {
        this.ZnifferModel.State = AppDocumentStates.Stopped;
        this.ZnifferModel.IsPortsEnabled = true;
        this.ZnifferModel.IsFreqsEnabled = true;
      }

      this.RefreshZnifferFrames(this.ZnifferModel.TraceModel, CancellationToken.None);
    }

    /// <summary>
    /// Returns true only when Connect reports Done and GetVersion succeeds; on false an error
    /// dialog is scheduled through BeginInvoke and the devices are not started.
    /// </summary>
    private bool StartZniffer()
    {
      var success = false;
      var portInfo = AutoProgDeviceTypes.None;
      CheckAutoProgZniffer(this.ZnifferModel.DataSource.SourceName, out portInfo);
      if (this.Zniffer.Connect(this.ZnifferModel.DataSource) == CommunicationStatuses.Done)
      {
        // Check whether it is a Zniffer at all - and gets the ApiVersion
        success = this.Zniffer.GetVersion();
      }

      // If Zniffer + ModuleType is 5.0.4+, try switching to 230400. 
      // If already at 230400, then leaving it at 230400 (no reason to switch back)
      var serialPortDataSource = (SerialPortDataSource)this.ZnifferModel.DataSource;
      // Only for the Zniffer52 API version. From any rate other than 230400: connect at 230400; if
      // that reports Done, reconnect at 115200 and ask the module to switch, then on success
      // reconnect at 230400, else tell it to stay at 115200. If connecting at 230400 fails,
      // reconnect at 115200. The frequency is then set at whichever rate results.
      if (success && this.Zniffer.ApiVersion == ZnifferApiVersion.Zniffer52)
      {
        if (serialPortDataSource.BaudRate != BaudRates.Baudrate_230400)
        {
          serialPortDataSource.BaudRate = BaudRates.Baudrate_230400;
          if (this.Zniffer.Connect(serialPortDataSource) == CommunicationStatuses.Done)
          {
            serialPortDataSource.BaudRate = BaudRates.Baudrate_115200;
            if (this.Zniffer.Connect(serialPortDataSource) == CommunicationStatuses.Done)
            {
              // Speed up the zniffer as much as module allows
              bool result = this.Zniffer.SetBaudRate(BaudRates.Baudrate_230400);
              if(result)
              {
                serialPortDataSource.BaudRate = BaudRates.Baudrate_230400;
                this.Zniffer.Connect(serialPortDataSource);
              }
              else
              {
                // The module cannot change baudrate, it stays at 115200
                this.Zniffer.SetBaudRate(BaudRates.Baudrate_115200);
              }
            }
          }
          else
          {
            serialPortDataSource.BaudRate = BaudRates.Baudrate_115200;
            this.Zniffer.Connect(serialPortDataSource); // Back to original baudrate
          }
        }
        this.Zniffer.SetFrequency(this.ZnifferModel.CurrentFrequency);
      }

      if (success)
      {
        this.Zniffer.Start();
        // The debug port is opened only when one other than NoneComPort is chosen, always at
        // 115200.
        if (this.ZnifferModel.DebugDataSource != null && this.ZnifferModel.DebugDataSource.SourceName != NoneComPort)
        {
          this.TextDevice.Connect(new SerialPortDataSource() { SourceName = this.ZnifferModel.DebugDataSource.SourceName, BaudRate = BaudRates.Baudrate_115200 });
        }
      }
      else
      {
        this.BeginInvoke(() =>
        {
          this.ShowDialog(new MessageBoxViewModel() { HasCancel = false }, new DialogSettings()
          {
            Title = "Z-Wave Zniffer",
            Description = $"No Zniffer module could be detected.{Environment.NewLine}Please ensure that a Zniffer module is connected and restart this application.",
            IsModal = true
          });
        });
      }

      return success;
    }

    /// <summary>
    /// Frames with no Data are skipped and use no line number; otherwise LineNo is incremented and
    /// stamped on the item, Data becomes the payload and the full Buffer is appended.
    /// </summary>
    private void ProcessReceivedTextDataFrame(IDataFrame textDataFrame)
    {
      if (textDataFrame.Data != null && textDataFrame.Data.Length >= 1)
      {
        this.ZnifferModel.LineNo++;
        var dataFrame = new ZWave.ZnifferApplication.DataFrame(textDataFrame.SessionId,
          DataFrameTypes.SingleCast, true, false, textDataFrame.SystemTimeStamp) { ApiType = ApiTypes.Serial, DataFrameType = DataFrameTypes.SingleCast };
        dataFrame.SetBuffer(textDataFrame.Data, 0, textDataFrame.Data.Length);
        dataFrame.DataItem.LineNo = this.ZnifferModel.LineNo;
        dataFrame.DataItem.ApiType = ApiTypes.Serial;
        dataFrame.AddData(textDataFrame.Buffer, 0, textDataFrame.Buffer.Length);

        this.Add(dataFrame.DataItem);
      }
    }

    private void FrameClient_FrameReceived(object sender, Utils.Events.EventArgs<IDataFrame> e)
    {
      if (e.Value is TextDataFrame textDataFrame)
      {
        ProcessReceivedTextDataFrame(textDataFrame);
      }
    }

    /// <summary>
    /// The split fires when the file is more than BlockDuration minutes old or holds more than
    /// BlockSize KiB, since &amp;&amp; binds tighter than ||; e.g. BlockSize 1024 splits after
    /// 1,048,576 bytes. The chunk that triggers the split is the first one written to the new file.
    /// </summary>
    private void TransportLayer_DataReceivedOrSent(object sender, Utils.Events.EventArgs<ZWave.Layers.DataChunk> e)
    {
      if (this.CaptureSettings != null && this.CaptureSettings.HasValue)
      {
        if (this.CaptureSettings.HasDurationValue && (DateTime.Now - this.StorageWriter.CreatedAt).TotalMinutes > this.CaptureSettings.BlockDuration
          || this.CaptureSettings.HasSizeValue && this.StorageWriter.TotalBytes > this.CaptureSettings.BlockSize * 1024)
        {
          var fileName = this.CaptureSettings.GetFileName();
          "AutoSplit: {0}"._DLOG(fileName);
          this.ZnifferModel.StoragePath = fileName;
          this.StorageWriter.Close();
          // The new file gets the same header; the parser reset and the clearing of shown frames
          // run through Invoke, so the trace starts empty with the new file.
          this.StorageWriter.Open(fileName, this.ZnifferModel.StorageHeader);
          this.Invoke(() =>
          {
            this.Zniffer.FrameClient.ResetParser();
            this.ClearZnifferFrames();
          });
        }
      }
          
      this.StorageWriter.Write(e.Value);
    }

    /// <summary>
    /// For Ver4 and Ver5 auto-programming port types it asks whether to update firmware and returns
    /// true whether or not the user agrees; other types return false with no dialog.
    /// FirmwareVersion is split into hundreds and remainder, e.g. 412 shows as ver. 4.12; a value
    /// of 0 or less omits the recommendation.
    /// </summary>
    private bool CheckAutoProgZniffer(string port, out AutoProgDeviceTypes portInfo)
    {
      portInfo = AutoProgDeviceTypes.None;
      portInfo = SerialPortDataSource.GetAutoProgType(port);
      if (portInfo == AutoProgDeviceTypes.Ver4 || portInfo == AutoProgDeviceTypes.Ver5)
      {
        var sb = new StringBuilder();
        sb.AppendLine("Firmware unknown.");
        sb.AppendLine();
        if (this.ZnifferModel.FirmwareVersion > 0)
          sb.AppendFormat("Recommended Firmware: ver. {0}.{1}.", this.ZnifferModel.FirmwareVersion / 100, this.ZnifferModel.FirmwareVersion % 100);
        sb.AppendLine();
        sb.AppendFormat("Do you want to update firmware?");
        if (this.ShowDialog(new MessageBoxViewModel(), new DialogSettings() { Title = "Z-Wave Zniffer", Description = sb.ToString(), IsModal = true }))
        {
          this.Zniffer.Connect(new SerialPortProgrammerDataSource(port));
          this.AutoProgZniffer();
        }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Turns the transport's debug output on while flashing and restores the earlier setting
    /// afterwards on both outcomes; a successful flash is followed by a 2-second wait.
    /// </summary>
    private void AutoProgZniffer()
    {
      var suppressDebugOutput = ((TransportClientBase)this.Zniffer.TransportClient).SuppressDebugOutput;
      ((TransportClientBase)this.Zniffer.TransportClient).SuppressDebugOutput = false;
      var pvm = new ProgrammerViewModel() { ShowDialog = this.ShowDialog };
      var exitCode = pvm.ProgramFlash(this.Zniffer.TransportClient);
      if (exitCode == ZWaveZniffer.Enums.ExitCodes.OK)
      {
        Thread.Sleep(2000);
      }
      else
      {
        this.ShowDialog(new MessageBoxViewModel(), new DialogSettings()
        {
          Title = "Z-Wave Zniffer",
          Description = $"Z-Wave Sniffer firmware update failed. Please use Z-Wave Programmer for Z-Wave Sniffer firmware update. ExitCode={exitCode}",
          IsModal = true
        });
      }
      ((TransportClientBase)this.Zniffer.TransportClient).SuppressDebugOutput = suppressDebugOutput;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // A service that never started (console -h, -v) has none of these.
        this.Zniffer?.Dispose();
        this.TextDevice?.Dispose();
        this.StorageWriter?.Dispose();
      }
      base.Dispose(disposing);
    }
  }
}
