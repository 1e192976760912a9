using System;
using System.Linq;
using ZWave.Enums;
using ZnifferApplication = ZWave.ZnifferApplication;

namespace ZWaveZniffer
{
    /// <summary>
    /// Byte-at-a-time state machine for raw "Data" chunks of a serial link: frames of
    /// SOF (0x01), length, type, command, data, checksum, where the length counts the bytes after
    /// it and the checksum is 0xFF xor'ed with every byte from the length on; and the one-byte
    /// ACK, NAK and CAN. Bytes outside frames (e.g. debug text) are kept and reported as one item
    /// when the next SOF arrives or the chunk ends.
    /// </summary>
    public static class BasicFrameParser
    {
        #region Fields

        /// <summary>
        /// The shortest frame holds type, command and checksum; the longest fills the caller's
        /// 255-byte buffer.
        /// </summary>
        private static readonly int MIN_FRAME_SIZE = 3;
        private static readonly int MAX_FRAME_SIZE = 253;

        #endregion
        #region Enums

        private enum BasicReceiveStates
        {
            SOF_HUNT = 0x0,
            LENGTH = 0x1,
            DATA = 0x2,
        }
        private enum FrameMarkers
        {
            Sof = 0x01,
            Ack = 0x06,
            Nak = 0x15,
            Can = 0x18
        }

        #endregion

        /// <summary>
        /// Feeds one byte and returns the updated context. Completed, Incompleted and
        /// StartedHasRemnant hold for one call only.
        /// </summary>
        public static ParserCtx Parse(ParserCtx context, byte data, bool isLastInDataChunk)
        {
            var ctx = context;

            switch (ctx.State)
            {
                case ParserStates.StartedHasRemnant:
                    {
                        ctx.RemnantIndex = 0;
                        ctx.State = ParserStates.Started;
                        break;
                    }
                case ParserStates.Completed:
                case ParserStates.Incompleted:
                    {
                        ctx.CurrentIndex = 0;
                        ctx.RemnantIndex = 0;
                        ctx.State = ParserStates.None;
                        break;
                    }
            }

            switch ((BasicReceiveStates)ctx.Value)
            {
                case BasicReceiveStates.SOF_HUNT:
                    if (data == (int)FrameMarkers.Sof)
                    {
                        // bytes buffered before the SOF are reported as a remnant
                        if (ctx.State == ParserStates.None && ctx.CurrentIndex > 0)
                        {
                            ctx.RemnantIndex = ctx.CurrentIndex;
                            ctx.State = ParserStates.StartedHasRemnant;
                        }
                        else
                        {
                            ctx.State = ParserStates.Started;
                        }
                        ctx.CurrentIndex = 0;
                        ctx.Value = (byte)BasicReceiveStates.LENGTH;
                    }
                    else if (ctx.CurrentIndex == 0 && (data == (int)FrameMarkers.Ack || data == (int)FrameMarkers.Nak || data == (int)FrameMarkers.Can))
                    {
                        ctx.FrameCount++;
                        ctx.State = ParserStates.Completed;
                    }
                    else if (isLastInDataChunk)
                    {
                        // the chunk ends outside a frame: what is buffered, this byte included
                        ctx.State = ParserStates.Incompleted;
                    }
                    break;
                case BasicReceiveStates.LENGTH:
                    if (data < MIN_FRAME_SIZE || data > MAX_FRAME_SIZE)
                    {
                        ctx.State = ParserStates.Incompleted;
                        ctx.Value = (byte)BasicReceiveStates.SOF_HUNT;
                    }
                    else
                    {
                        // SOF and length precede the counted bytes, so the last one lands at
                        // index length + 1
                        ctx.DataLength = data + 1;
                        ctx.Value = (byte)BasicReceiveStates.DATA;
                    }
                    break;
                case BasicReceiveStates.DATA:
                    if (ctx.CurrentIndex >= ctx.DataLength)
                    {
                        ctx.FrameCount++;
                        ctx.State = ParserStates.Completed;
                        ctx.Value = (byte)BasicReceiveStates.SOF_HUNT;
                    }
                    break;
                default:
                    ctx.State = ParserStates.Incompleted;
                    ctx.Value = (byte)BasicReceiveStates.SOF_HUNT;
                    break;
            }

            return ctx;
        }

        /// <summary>
        /// Returns a frame when the last Parse call completed one, the bytes outside frames when it
        /// reported a remnant or an incomplete run, otherwise null. The caller has already stored
        /// the current byte; prev is the byte it overwrote, the first byte of a remnant.
        /// </summary>
        public static ZnifferApplication.DataItem GetDataItem(ApiTypes apiType, DateTime timeStamp, bool isOutcome, ushort sessionId, ParserCtx parserCtx, byte prev, byte[] parserBuffer)
        {
            byte[] data = null;
            byte headerType = ZnifferApplication.HeaderStore.H_OTHER_UNKNOWN;

            if (parserCtx.State == ParserStates.Completed && parserCtx.CurrentIndex > 0)
            {
                data = parserBuffer.Take(parserCtx.CurrentIndex).ToArray();
                headerType = ZnifferApplication.HeaderStore.H_OTHER;
                if (data.Length > 1)
                {
                    byte crc = 0xFF;
                    for (int i = 1; i < data.Length - 1; i++)
                    {
                        crc ^= data[i];
                    }
                    if (crc != data[data.Length - 1])
                    {
                        headerType = ZnifferApplication.HeaderStore.H_OTHER_CRC_FALSE;
                    }
                }
            }
            else if (parserCtx.State == ParserStates.StartedHasRemnant && parserCtx.RemnantIndex > 0)
            {
                data = new[] { prev }.Concat(parserBuffer.Skip(1).Take(parserCtx.RemnantIndex - 1)).ToArray();
            }
            else if (parserCtx.State == ParserStates.Incompleted && parserCtx.CurrentIndex > 0)
            {
                data = parserBuffer.Take(parserCtx.CurrentIndex).ToArray();
            }

            ZnifferApplication.DataItem dataItem = null;
            if (data != null)
            {
                dataItem = new ZnifferApplication.DataItem();
                dataItem.ApiType = apiType;
                dataItem.CreatedAt = timeStamp;
                dataItem.SetData(data);
                dataItem.HeaderType = headerType;
                // as for other raw chunks: the direction in Channel, the session id in Rssi
                dataItem.Channel = (byte)(isOutcome ? 1 : 0);
                dataItem.Rssi = (byte)sessionId;
            }
            return dataItem;
        }
    }
}
