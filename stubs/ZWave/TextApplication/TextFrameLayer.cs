// Stand-in for the outside ZWave library: the text frame layer, which cuts the debug port's bytes into lines.
using System;
using System.Collections.Generic;
using Utils.Events;
using ZWave.Layers;

namespace ZWave.TextApplication
{
  public class TextFrameLayer
  {
    private readonly Dictionary<ushort, List<byte>> _lines = new Dictionary<ushort, List<byte>>();

    /// <summary>Raised with a TextDataFrame for each line read.</summary>
    public event EventHandler<EventArgs<IDataFrame>> FrameTransmitted;

    /// <summary>Collects the bytes of a session; each LF ends a line.</summary>
    public void ParseData(DataChunk chunk)
    {
      var data = chunk.GetDataBuffer();
      if (data == null)
        return;
      var frames = new List<TextDataFrame>();
      lock (_lines)
      {
        if (!_lines.TryGetValue(chunk.SessionId, out var line))
          _lines[chunk.SessionId] = line = new List<byte>();
        foreach (var b in data)
        {
          line.Add(b);
          if (b == (byte)'\n')
          {
            frames.Add(new TextDataFrame(chunk.SessionId, line.ToArray(), chunk.TimeStamp));
            line.Clear();
          }
        }
      }
      foreach (var frame in frames)
        this.FrameTransmitted?.Invoke(this, new EventArgs<IDataFrame>(frame));
    }

    /// <summary>Drops the unfinished line of a session.</summary>
    public void ResetParser(ushort sessionId)
    {
      lock (_lines)
        _lines.Remove(sessionId);
    }
  }
}
