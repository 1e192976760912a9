// Stand-in for the outside ZWave library: the generated shape of COMMAND_CLASS_TRANSPORT_SERVICE_V2.
namespace ZWave.CommandClasses
{
  public class COMMAND_CLASS_TRANSPORT_SERVICE_V2
  {
    /// <summary>
    /// 0x55 0xC0|size1: datagram size (low byte), properties2 (bit 3 header extension, bits 4-7
    /// session id), [extension length, header extension], payload, 2-byte frame check sequence.
    /// </summary>
    public class COMMAND_FIRST_SEGMENT
    {
      public Tproperties1 properties1;
      public byte datagramSize2;
      public Tproperties2 properties2;
      public byte[] payload = new byte[0];

      public struct Tproperties1
      {
        public byte datagramSize1;

        public static implicit operator Tproperties1(byte data)
        {
          return new Tproperties1 { datagramSize1 = (byte)(data & 0x07) };
        }
      }

      public struct Tproperties2
      {
        public byte ext;

        public static implicit operator Tproperties2(byte data)
        {
          return new Tproperties2 { ext = (byte)((data >> 3) & 0x01) };
        }
      }

      public static implicit operator COMMAND_FIRST_SEGMENT(byte[] data)
      {
        var ret = new COMMAND_FIRST_SEGMENT();
        var reader = new CommandReader(data, 1);
        ret.properties1 = reader.Byte();
        ret.datagramSize2 = reader.Byte();
        ret.properties2 = reader.Byte();
        if (ret.properties2.ext == 0x01)
        {
          reader.Bytes(reader.Byte());
        }
        ret.payload = reader.Bytes(reader.Left - 2);
        return ret;
      }
    }

    /// <summary>
    /// 0x55 0xE0|size1: datagram size (low byte), properties2 (bits 0-2 offset high bits, bit 3
    /// header extension, bits 4-7 session id), datagram offset (low byte), [extension length,
    /// header extension], payload, 2-byte frame check sequence.
    /// </summary>
    public class COMMAND_SUBSEQUENT_SEGMENT
    {
      public Tproperties1 properties1;
      public byte datagramSize2;
      public Tproperties2 properties2;
      public byte datagramOffset2;
      public byte[] payload = new byte[0];

      public struct Tproperties1
      {
        public byte datagramSize1;

        public static implicit operator Tproperties1(byte data)
        {
          return new Tproperties1 { datagramSize1 = (byte)(data & 0x07) };
        }
      }

      public struct Tproperties2
      {
        public byte datagramOffset1;
        public byte ext;

        public static implicit operator Tproperties2(byte data)
        {
          return new Tproperties2 { datagramOffset1 = (byte)(data & 0x07), ext = (byte)((data >> 3) & 0x01) };
        }
      }

      public static implicit operator COMMAND_SUBSEQUENT_SEGMENT(byte[] data)
      {
        var ret = new COMMAND_SUBSEQUENT_SEGMENT();
        var reader = new CommandReader(data, 1);
        ret.properties1 = reader.Byte();
        ret.datagramSize2 = reader.Byte();
        ret.properties2 = reader.Byte();
        ret.datagramOffset2 = reader.Byte();
        if (ret.properties2.ext == 0x01)
        {
          reader.Bytes(reader.Byte());
        }
        ret.payload = reader.Bytes(reader.Left - 2);
        return ret;
      }
    }
  }
}
