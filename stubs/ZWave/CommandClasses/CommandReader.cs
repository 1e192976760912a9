// Stand-in for the outside ZWave library: the byte reader behind the generated command-class shapes.
using System;
using System.Linq;

namespace ZWave.CommandClasses
{
  /// <summary>
  /// Reads the fields of a Z-Wave command (byte 0 command class, byte 1 command, then fields).
  /// Reading past the end gives 0 or an empty array, as a short frame must not stop the capture.
  /// </summary>
  internal class CommandReader
  {
    private readonly byte[] _data;
    public int Index { get; set; }

    public CommandReader(byte[] data, int start)
    {
      _data = data ?? new byte[0];
      Index = start;
    }

    public int Left
    {
      get { return Math.Max(0, _data.Length - Index); }
    }

    public byte Byte()
    {
      byte ret = Index < _data.Length ? _data[Index] : (byte)0;
      Index++;
      return ret;
    }

    public byte[] Bytes(int count)
    {
      byte[] ret = _data.Skip(Index).Take(Math.Max(0, count)).ToArray();
      Index += Math.Max(0, count);
      return ret;
    }
  }
}
