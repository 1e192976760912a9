// Stand-in for the outside ZWave library: the generated shape of COMMAND_CLASS_SECURITY (S0).
namespace ZWave.CommandClasses
{
  public class COMMAND_CLASS_SECURITY
  {
    public const byte ID = 0x98;

    /// <summary>
    /// 0x98 0x81 (or 0xC1 with nonce get): 8-byte initialization vector (sender nonce), encrypted
    /// properties byte and command bytes, receiver nonce identifier, 8-byte message authentication code.
    /// </summary>
    public class SECURITY_MESSAGE_ENCAPSULATION
    {
      public byte[] initializationVector = new byte[0];
      public byte[] commandByte = new byte[0];
      public byte receiversNonceIdentifier;
      public byte[] messageAuthenticationCode = new byte[0];

      public struct Tproperties1
      {
        public byte sequenceCounter;
        public byte sequenced;
        public byte secondFrame;

        public static implicit operator Tproperties1(byte data)
        {
          return new Tproperties1
          {
            sequenceCounter = (byte)(data & 0x0F),
            sequenced = (byte)((data >> 4) & 0x01),
            secondFrame = (byte)((data >> 5) & 0x01)
          };
        }
      }

      public static implicit operator SECURITY_MESSAGE_ENCAPSULATION(byte[] data)
      {
        var ret = new SECURITY_MESSAGE_ENCAPSULATION();
        var reader = new CommandReader(data, 2);
        ret.initializationVector = reader.Bytes(8);
        reader.Byte(); // properties1, encrypted with the command bytes
        ret.commandByte = reader.Bytes(reader.Left - 9);
        ret.receiversNonceIdentifier = reader.Byte();
        ret.messageAuthenticationCode = reader.Bytes(8);
        return ret;
      }
    }
  }
}
