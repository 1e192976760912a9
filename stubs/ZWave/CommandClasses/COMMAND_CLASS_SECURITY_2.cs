// Stand-in for the outside ZWave library: the generated shape of COMMAND_CLASS_SECURITY_2 (S2).
using System.Collections.Generic;

namespace ZWave.CommandClasses
{
  public class COMMAND_CLASS_SECURITY_2
  {
    public const byte ID = 0x9F;

    /// <summary>
    /// 0x9F 0x03: sequence number, properties1 (bit 0 extension, bit 1 encrypted extension), the
    /// unencrypted extensions (length, properties, data; each with more-to-follow), then the CCM
    /// ciphertext object (encrypted extensions, command and auth tag).
    /// </summary>
    public class SECURITY_2_MESSAGE_ENCAPSULATION
    {
      public const byte ID = 0x03;

      public byte sequenceNumber;
      public Tproperties1 properties1;
      public IList<TVG1> vg1 = new List<TVG1>();

      public struct Tproperties1
      {
        public byte extension;

        public static implicit operator Tproperties1(byte data)
        {
          return new Tproperties1 { extension = (byte)(data & 0x01) };
        }
      }

      public class TVG1
      {
        /// <summary>Length of the whole extension: this byte, properties1 and the data.</summary>
        public byte extensionLength;
        public Tproperties1 properties1;
        public byte[] extension = new byte[0];

        public struct Tproperties1
        {
          public byte type;
          public byte critical;
          public byte moreToFollow;

          public static implicit operator Tproperties1(byte data)
          {
            return new Tproperties1
            {
              type = (byte)(data & 0x3F),
              critical = (byte)((data >> 6) & 0x01),
              moreToFollow = (byte)((data >> 7) & 0x01)
            };
          }
        }
      }

      /// <summary>Reads extensions from the reader's position until one has no more-to-follow flag.</summary>
      internal static IList<TVG1> ReadExtensions(CommandReader reader)
      {
        var ret = new List<TVG1>();
        TVG1 item;
        do
        {
          item = new TVG1();
          item.extensionLength = reader.Byte();
          item.properties1 = reader.Byte();
          item.extension = reader.Bytes(item.extensionLength - 2);
          ret.Add(item);
        }
        while (item.properties1.moreToFollow == 1 && item.extensionLength >= 2 && reader.Left > 0);
        return ret;
      }

      public static implicit operator SECURITY_2_MESSAGE_ENCAPSULATION(byte[] data)
      {
        var ret = new SECURITY_2_MESSAGE_ENCAPSULATION();
        var reader = new CommandReader(data, 2);
        ret.sequenceNumber = reader.Byte();
        ret.properties1 = reader.Byte();
        if (ret.properties1.extension == 0x01)
        {
          ret.vg1 = ReadExtensions(reader);
        }
        return ret;
      }
    }
  }
}
