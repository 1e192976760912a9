// Stand-in for the outside ZWave library: the sniffer frame layer, which cuts the module's 4.x capture stream into DataItems.
using System;
using System.Collections.Generic;
using ZWave.Enums;
using ZWave.Xml.FrameHeader;
using ZWave.ZnifferApplication.Enums;

namespace ZWave.ZnifferApplication
{
  public class ZnifferFrameLayer
  {
    public ZnifferFrameLayer(FrameDefinition frameDefinition)
    {
      this.FrameDefinition = frameDefinition;
    }

    /// <summary>Used to find the header of each frame; null leaves HeaderType unset.</summary>
    public FrameDefinition FrameDefinition { get; private set; }

    public ZnifferFrameClient CreateClient()
    {
      return new ZnifferFrameClient(this.FrameDefinition);
    }
  }

  /// <summary>
  /// Parser of the 4.x capture records (RSSI always present), byte by byte:
  ///   frame      21 01 TS TS SPEED|CH FREQ RSSI 21 03 LEN DATA[LEN]   (LEN 0 = duplicate, LEN 1-2 or 255 = junk)
  ///   beam       21 01 TS TS SPEED|CH FREQ RSSI 21 02 TYPE DEST
  ///   wake start 21 04 TS TS SPEED|CH FREQ RSSI TYPE DEST VER [HASH when VER == 1]
  ///   wake stop  21 05 TS TS RSSI COUNT COUNT
  /// </summary>
  public class ZnifferFrameClient
  {
    private readonly FrameDefinition _frameDefinition;
    private readonly List<byte> _record = new List<byte>();
    private int _expected;

    public ZnifferFrameClient(FrameDefinition frameDefinition)
    {
      _frameDefinition = frameDefinition;
    }

    public void ResetParser()
    {
      lock (_record)
      {
        _record.Clear();
        _expected = 0;
      }
    }

    /// <summary>Feeds one byte; returns the DataItem its record completes, else null.</summary>
    public DataItem Parse(byte b, DateTime timeStamp)
    {
      lock (_record)
      {
        _record.Add(b);
        var n = _record.Count;
        if (n == 1)
        {
          if (b != 0x21)
            _record.Clear();
          return null;
        }
        if (n == 2)
        {
          if (b == 0x01) _expected = 10;      // known once the data marker is read
          else if (b == 0x04) _expected = 10; // 11 with a home-ID hash
          else if (b == 0x05) _expected = 7;
          else Restart(b);
          return null;
        }
        var type = _record[1];
        if (type == 0x01 && n == 8 && b != 0x21 || type == 0x01 && n == 9 && b != 0x02 && b != 0x03)
        {
          Restart(b);
          return null;
        }
        if (type == 0x01 && n == 10)
        {
          if (_record[8] == 0x02)
            _expected = 11;
          else if (b == 0)
            _expected = 10; // duplicate: the record ends with its length byte
          else if (b < 3 || b == 255)
          {
            Restart(b);
            return null;
          }
          else
            _expected = 10 + b;
        }
        if (type == 0x04 && n == 10 && b == 1)
          _expected = 11;
        if (n < _expected)
          return null;
        var data = _record.ToArray();
        _record.Clear();
        return this.CreateDataItem(data, timeStamp);
      }
    }

    /// <summary>A record broken off by a bad byte: the byte may start the next record.</summary>
    private void Restart(byte b)
    {
      _record.Clear();
      if (b == 0x21)
        _record.Add(b);
    }

    private DataItem CreateDataItem(byte[] data, DateTime timeStamp)
    {
      var item = new DataItem { ApiType = ApiTypes.Zniffer, CreatedAt = timeStamp };
      item.Systime = (ushort)((data[2] << 8) | data[3]);
      var type = data[1];
      if (type == 0x05)
      {
        item.Rssi = data[4];
        item.SetData(Slice(data, 5));
        item.WakeUpBeamType = WakeUpBeamTypes.WakeUpStop;
        item.WakeupCounter = (ushort)((data[5] << 8) | data[6]);
      }
      else
      {
        item.Speed = (byte)(data[4] & 0x1F);
        item.Channel = (byte)(data[4] >> 5);
        item.Frequency = data[5];
        item.Rssi = data[6];
        if (type == 0x04)
        {
          item.SetData(Slice(data, 7));
          item.WakeUpBeamType = WakeUpBeamTypes.WakeUpStart;
          item.WakeupCounter = 1;
        }
        else if (data[8] == 0x02)
        {
          item.SetData(Slice(data, 9));
          item.WakeUpBeamType = WakeUpBeamTypes.Beam;
          item.WakeupCounter = 1;
        }
        else if (data[9] > 0)
        {
          item.SetData(Slice(data, 10));
        }
      }
      this.SetHeaderType(item);
      return item;
    }

    private void SetHeaderType(DataItem item)
    {
      if (_frameDefinition == null)
        return;
      if (item.WakeupCounter == 0)
      {
        Header header = null;
        var speed = (byte)(item.Speed > 0x01 ? 0x02 : 0x01);
        byte bfs = 0;
        if (item.Speed == 0x03)
          bfs = 0x02;
        else if (_frameDefinition.FrequencyHeaders.ContainsKey(item.Frequency))
          bfs = _frameDefinition.FrequencyHeaders[item.Frequency];
        if (!_frameDefinition.ParseHeaderWithCrc(item.DataBuffer, speed, bfs, ref header))
          item.HeaderType = HeaderStore.H_CRC_FALSE;
        else
          item.HeaderType = header != null ? header.Key : HeaderStore.H_UNKNOWN;
      }
      else if (item.WakeUpBeamType == WakeUpBeamTypes.WakeUpStart)
        item.HeaderType = HeaderStore.H_WAKEUP_START;
      else if (item.WakeUpBeamType == WakeUpBeamTypes.WakeUpStop)
        item.HeaderType = HeaderStore.H_WAKEUP_STOP;
      else
        item.HeaderType = HeaderStore.H_WAKEUP;
    }

    private static byte[] Slice(byte[] data, int from)
    {
      var result = new byte[data.Length - from];
      Array.Copy(data, from, result, 0, result.Length);
      return result;
    }
  }
}
