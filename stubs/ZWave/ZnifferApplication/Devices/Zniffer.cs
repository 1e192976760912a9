// Stand-in for the outside ZWave library: the sniffer module on a serial port (real serial I/O through the transport client).
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Utils;
using ZWave.Layers;
using ZWave.ZnifferApplication.Enums;
using ZWave.ZnifferApplication.Operations;

namespace ZWave.ZnifferApplication.Devices
{
  /// <summary>
  /// Commands use a framing of this stand-in's own (no module here defines one):
  ///   request  23 CMD LEN PAYLOAD[LEN]   host to module
  ///   answer   23 CMD LEN PAYLOAD[LEN]   module to host, same CMD, within ResponseTimeoutMs
  /// CMD 01 get version        answer: API version (ZnifferApiVersion value), version, revision
  ///     02 get frequencies    answer: current frequency code, then the supported codes
  ///     03 get frequency name payload: code; answer: channel count, ASCII name
  ///     04 start, 05 stop     answer: empty
  ///     06 set frequency      payload: code; answer: the code now in use
  ///     0E set baud rate      payload: 0 = 115200, 1 = 230400; answer: 1 accepted, 0 refused
  /// Any other byte received belongs to the capture stream (4.x records, see ZnifferFrameClient).
  /// </summary>
  public class Zniffer : IDisposable
  {
    private const byte CommandMarker = 0x23;
    private const int ResponseTimeoutMs = 500;
    private readonly object _requestLock = new object();
    private readonly object _receiveLock = new object();
    private readonly AutoResetEvent _answered = new AutoResetEvent(false);
    private readonly List<ListenDataOperation> _listeners = new List<ListenDataOperation>();
    private readonly List<byte> _answer = new List<byte>();
    private byte _pendingCommand;
    private byte[] _answerPayload;
    private byte _frequency;

    public Zniffer(ITransportClient transportClient, ZnifferFrameClient frameClient, ZnifferSessionClient sessionClient)
    {
      this.TransportClient = transportClient;
      this.FrameClient = frameClient;
      this.SessionClient = sessionClient;
      transportClient.ReceiveDataCallback = this.OnDataReceived;
    }

    public ITransportClient TransportClient { get; private set; }

    public ZnifferFrameClient FrameClient { get; private set; }

    public ZnifferSessionClient SessionClient { get; private set; }

    public ZnifferApiVersion ApiVersion { get; private set; } = ZnifferApiVersion.Undefined;

    /// <summary>Codes of the frequencies the module supports, as it last reported them.</summary>
    public byte[] Frequencies { get; private set; }

    /// <summary>The module's current frequency; setting it asks the module to change.</summary>
    public byte Frequency
    {
      get { return _frequency; }
      set { this.SetFrequency(value); }
    }

    public CommunicationStatuses Connect(IDataSource dataSource)
    {
      this.FrameClient.ResetParser();
      return this.TransportClient.Connect(dataSource);
    }

    public void Disconnect()
    {
      this.TransportClient.Disconnect();
    }

    public ListenDataOperation ListenData(ListenDataOperation.DataItemCallbackDelegate callback)
    {
      var operation = new ListenDataOperation(callback);
      lock (_listeners)
        _listeners.Add(operation);
      return operation;
    }

    public GetVersionResult GetVersion()
    {
      var answer = this.Request(0x01);
      if (answer == null || answer.Length < 3)
        return null;
      var apiVersion = Enum.ToObject(typeof(ZnifferApiVersion), answer[0]);
      this.ApiVersion = Enum.IsDefined(typeof(ZnifferApiVersion), apiVersion) ? (ZnifferApiVersion)apiVersion : ZnifferApiVersion.Undefined;
      return new GetVersionResult(answer[1], answer[2]);
    }

    /// <summary>
    /// Reads the current and supported frequencies, then the name of each; empty when the module
    /// does not answer.
    /// </summary>
    public Dictionary<byte, RFrequency> GetFrequencies()
    {
      var result = new Dictionary<byte, RFrequency>();
      var answer = this.Request(0x02);
      if (answer == null || answer.Length < 1)
        return result;
      _frequency = answer[0];
      this.Frequencies = new byte[answer.Length - 1];
      Array.Copy(answer, 1, this.Frequencies, 0, this.Frequencies.Length);
      foreach (var code in this.Frequencies)
      {
        var name = this.Request(0x03, code);
        if (name != null && name.Length > 1)
          result[code] = new RFrequency(Encoding.ASCII.GetString(name, 1, name.Length - 1), name[0]);
      }
      return result;
    }

    public void SetFrequency(byte frequency)
    {
      var answer = this.Request(0x06, frequency);
      if (answer != null && answer.Length > 0)
        _frequency = answer[0];
    }

    public bool SetBaudRate(BaudRates baudRate)
    {
      var answer = this.Request(0x0E, (byte)(baudRate == BaudRates.BaudRate230400 ? 1 : 0));
      return answer != null && answer.Length > 0 && answer[0] == 1;
    }

    public void Start()
    {
      this.Request(0x04);
    }

    public void Stop()
    {
      this.Request(0x05);
    }

    /// <summary>Writes a request and waits for its answer; null when the port is closed or nothing answers in time.</summary>
    private byte[] Request(byte command, params byte[] payload)
    {
      var client = this.TransportClient;
      lock (_requestLock)
      {
        if (!client.IsOpen)
          return null;
        var frame = new byte[payload.Length + 3];
        frame[0] = CommandMarker;
        frame[1] = command;
        frame[2] = (byte)payload.Length;
        Array.Copy(payload, 0, frame, 3, payload.Length);
        lock (_receiveLock)
        {
          _answerPayload = null;
          _answer.Clear();
          _pendingCommand = command;
          _answered.Reset();
        }
        var answered = client.WriteData(frame) == frame.Length && _answered.WaitOne(ResponseTimeoutMs);
        lock (_receiveLock)
        {
          _pendingCommand = 0;
          return answered ? _answerPayload : null;
        }
      }
    }

    /// <summary>
    /// Called by the transport client for each chunk read. While a request waits, its answer is
    /// taken out of the stream; every other byte goes to the frame parser.
    /// </summary>
    private void OnDataReceived(DataChunk chunk)
    {
      var data = chunk.GetDataBuffer();
      if (data == null)
        return;
      var items = new List<DataItem>();
      lock (_receiveLock)
      {
        foreach (var b in data)
        {
          if (_pendingCommand != 0)
          {
            if (_answer.Count == 1 && b != _pendingCommand)
            {
              // "23" was capture data after all
              _answer.Clear();
              this.Feed(CommandMarker, chunk.TimeStamp, items);
            }
            if (_answer.Count > 0 || b == CommandMarker)
            {
              this.TakeAnswerByte(b);
              continue;
            }
          }
          this.Feed(b, chunk.TimeStamp, items);
        }
      }
      // Handed on outside the lock, so a listener may wait on another thread that sends a request.
      ListenDataOperation[] listeners;
      lock (_listeners)
        listeners = _listeners.ToArray();
      foreach (var item in items)
        foreach (var listener in listeners)
          listener.Callback(item);
    }

    private void Feed(byte b, DateTime timeStamp, List<DataItem> items)
    {
      var item = this.FrameClient.Parse(b, timeStamp);
      if (item != null)
        items.Add(item);
    }

    private void TakeAnswerByte(byte b)
    {
      _answer.Add(b);
      if (_answer.Count >= 3 && _answer.Count == _answer[2] + 3)
      {
        _answerPayload = _answer.GetRange(3, _answer[2]).ToArray();
        _answer.Clear();
        _pendingCommand = 0;
        _answered.Set();
      }
    }

    public void Dispose()
    {
      this.TransportClient.Dispose();
      _answered.Close();
    }
  }
}
