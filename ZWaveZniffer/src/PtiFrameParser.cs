using System;
using System.Linq;
using ZWave.Enums;
using ZWave.Xml.FrameHeader;
using ZnifferApplication = ZWave.ZnifferApplication;

namespace ZWaveZniffer
{
    /// <summary>
    /// Turns one record of a network adapter into a DataItem. The services cut the records out of
    /// the received or stored chunks; a record is
    ///   '[' (0x5B), L, R, F[0] .. F[L-3], ']' (0x5D)
    /// where L counts the bytes after it up to and including ']' and R is a reserved byte that the
    /// services skip. F, the frame handed to GetDataItem, is
    ///   F[0]          header version: 2 (11-byte header) or 3 (18-byte header), H = header length
    ///   F[1..H-1]     rest of the adapter's header (time stamp, sequence), not read here
    ///   F[H]          0xF8 received radio frame, 0xFC transmitted radio frame
    ///   F[H+1..E-1]   the Z-Wave MAC frame with its checksum or CRC-16
    ///   F[E]          0xF9 at E = Length-6 (received), 0xFD at E = Length-5 (transmitted)
    ///   F[E+1..]      radio info: received RSSI, channel, speed, frequency, status;
    ///                 transmitted channel, speed, frequency, status
    /// A radio frame without its end marker keeps the MAC frame up to the end and has no radio
    /// info. Any other frame is a MsgCommand frame of the adapter and is shown raw.
    /// </summary>
    public static class PtiFrameParser
    {
        private const int DCH_LENGTH_VER2 = 11;
        private const int DCH_LENGTH_VER3 = 18;
        private const byte RX_START = 0xF8;
        private const byte RX_END = 0xF9;
        private const byte TX_START = 0xFC;
        private const byte TX_END = 0xFD;

        public static ZnifferApplication.DataItem GetDataItem(ApiTypes apiType, DateTime timeStamp, FrameDefinition frameDefinition, ushort sessionId, byte[] frame)
        {
            if (frame == null || frame.Length == 0)
            {
                return null;
            }

            var dataItem = new ZnifferApplication.DataItem();
            dataItem.CreatedAt = timeStamp;

            int headerLength = frame[0] == 2 ? DCH_LENGTH_VER2 : frame[0] == 3 ? DCH_LENGTH_VER3 : 0;
            if (apiType == ApiTypes.MsgCommand_V1 || headerLength == 0 || frame.Length <= headerLength + 6 ||
                (frame[headerLength] != RX_START && frame[headerLength] != TX_START))
            {
                // MsgCommand frame: raw bytes, with the session id in Rssi as for other raw chunks
                dataItem.ApiType = ApiTypes.MsgCommand_V1;
                dataItem.SetData(frame);
                dataItem.HeaderType = ZnifferApplication.HeaderStore.H_OTHER;
                dataItem.Rssi = (byte)sessionId;
                return dataItem;
            }

            dataItem.ApiType = apiType;
            var isRx = frame[headerLength] == RX_START;
            var end = isRx ? frame.Length - 6 : frame.Length - 5;
            if (frame[end] == (isRx ? RX_END : TX_END))
            {
                var index = end + 1;
                if (isRx)
                {
                    dataItem.Rssi = frame[index++];
                }
                dataItem.Channel = frame[index++];
                dataItem.Speed = frame[index++];
                dataItem.Frequency = frame[index];
            }
            else
            {
                end = frame.Length;
            }
            dataItem.SetData(frame.Skip(headerLength + 1).Take(end - headerLength - 1).ToArray());

            ZnifferFrame4xParser.ParseHeaderWithCrc(frameDefinition, dataItem);
            return dataItem;
        }
    }
}
