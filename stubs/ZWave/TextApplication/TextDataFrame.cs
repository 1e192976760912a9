// Stand-in for the outside ZWave library: one line of text read from the debug port.
using System;
using ZWave.Layers;

namespace ZWave.TextApplication
{
  public class TextDataFrame : IDataFrame
  {
    public TextDataFrame(ushort sessionId, byte[] buffer, DateTime systemTimeStamp)
    {
      this.SessionId = sessionId;
      this.Buffer = buffer;
      this.SystemTimeStamp = systemTimeStamp;
      var length = buffer.Length;
      while (length > 0 && (buffer[length - 1] == '\n' || buffer[length - 1] == '\r'))
        length--;
      this.Data = new byte[length];
      Array.Copy(buffer, this.Data, length);
    }

    /// <summary>The line as read, with its line end.</summary>
    public byte[] Buffer { get; private set; }

    /// <summary>The line's text without its line end.</summary>
    public byte[] Data { get; private set; }

    public ushort SessionId { get; private set; }

    public DateTime SystemTimeStamp { get; private set; }
  }
}
