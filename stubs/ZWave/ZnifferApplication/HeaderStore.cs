// Stand-in for the outside ZWave library: header keys (DataItem.HeaderType) and their kinds.
using System.Collections.Generic;
using ZWave.Xml.FrameHeader;

namespace ZWave.ZnifferApplication
{
    /// <summary>
    /// Keys of FrameDefinition.xml's headers: the low nibble is the kind (1 singlecast, 2 multicast,
    /// 3 ack, 4 routed singlecast, 5 routed ack, 6 routed error, 7 broadcast), the high nibble the
    /// speed class and frame format (0x0_ 9.6/40 kbit/s, 0x1_ 100 kbit/s, 0x2_ three-channel).
    /// The other keys are given by the parsers.
    /// </summary>
    public static class HeaderStore
    {
        public const byte H_WAKEUP = 0x0D;
        public const byte H_WAKEUP_START = 0x0E;
        public const byte H_WAKEUP_STOP = 0x0F;
        public const byte H_OTHER = 0xF0;
        public const byte H_OTHER_CRC_FALSE = 0xF1;
        public const byte H_OTHER_UNKNOWN = 0xF2;
        public const byte H_UNKNOWN = 0xFE;
        public const byte H_CRC_FALSE = 0xFF;

        public static Dictionary<byte, Header> Headers { get; set; } = new Dictionary<byte, Header>();

        private static bool IsKind(byte h, int kind)
        {
            return h < 0x30 && (h & 0x0F) == kind;
        }

        public static bool GetIsSinglecast(byte h)
        {
            return IsKind(h, 1) || IsKind(h, 4);
        }

        public static bool GetIsBroadcast(byte h)
        {
            return IsKind(h, 7);
        }

        public static bool GetIsRoutedSinglecast(byte h)
        {
            return IsKind(h, 4);
        }

        public static bool GetIsRoutedAck(byte h)
        {
            return IsKind(h, 5);
        }

        public static bool GetIsRoutedError(byte h)
        {
            return IsKind(h, 6);
        }
    }
}
