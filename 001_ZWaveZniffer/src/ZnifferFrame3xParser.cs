using System;
using System.Linq;
using ZWave.Enums;
using ZWave.Xml.FrameHeader;
using ZnifferApplication = ZWave.ZnifferApplication;

namespace ZWaveZniffer
{
    /// <summary>
    /// Byte-at-a-time state machine for the legacy (3.x) capture stream. Its records are the 4.x
    /// frames without the RSSI byte; there are no wake-up start and stop records. Beams are
    /// reported one by one as untyped wake-up items, which the service counts in runs.
    /// </summary>
    public static class ZnifferFrame3xParser
    {
        #region Fields

        /// <summary>
        /// A length byte below 3 is treated as junk, and so is 255 or more. A length of 0 is
        /// handled apart, as a duplicate.
        /// </summary>
        private static readonly int MIN_FRAME_SIZE = 3;
        private static readonly int MAX_FRAME_SIZE = 255;

        #endregion
        #region Enums

        private enum Frame3xReceiveStates
        {
            SOF_HUNT = 0x0,
            TYPE = 0x1,
            TIME_STAMP_1 = 2,
            TIME_STAMP_2 = 3,
            SPEED_CHANNEL = 4,
            CURRENT_FREQUENCY = 5,
            DATA_MARKER = 6,
            SOF_DATA = 7,
            DATA_LENGTH = 8,
            DATA = 9,
            BEAM_TYPE = 10,
            BEAM_DESTINATION = 11,
        }
        private enum FrameMarkers
        {
            DataSof = 0x21,
            WakeupData = 0x02,
            Sof = 0x01,
            Data = 0x03
        }

        #endregion

        /// <summary>
        /// Feeds one byte and returns the updated context, as ZnifferFrame4xParser.Parse does
        /// without RSSI.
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

            var value = (Frame3xReceiveStates)ctx.Value;
            switch (value)
            {
                case Frame3xReceiveStates.SOF_HUNT:
                    if (data == (int)FrameMarkers.DataSof) // SOF
                    {
                        if (ctx.State == ParserStates.None && ctx.CurrentIndex > 0)
                        {
                            ctx.RemnantIndex = ctx.CurrentIndex;
                            ctx.State = ParserStates.StartedHasRemnant;
                        } else
                        {
                            ctx.RemnantIndex = 0;
                            ctx.State = ParserStates.Started;
                        }

                        ctx.CurrentIndex = 0;
                        ctx.Value = (byte)Frame3xReceiveStates.TYPE;
                    }
                    else if (ctx.State == ParserStates.None && ctx.CurrentIndex > 0 && isLastInDataChunk)
                    {
                        ctx.State = ParserStates.Incompleted;
                    }
                    break;
                case Frame3xReceiveStates.TYPE:
                    // only data records; wake-up start and stop records came with 4.x
                    ctx.Value = data == (int)FrameMarkers.Sof ? (byte)Frame3xReceiveStates.TIME_STAMP_1 : (byte)Frame3xReceiveStates.SOF_HUNT;
                    break;
                case Frame3xReceiveStates.TIME_STAMP_1:
                    ctx.Value = (byte)Frame3xReceiveStates.TIME_STAMP_2;
                    break;
                case Frame3xReceiveStates.TIME_STAMP_2:
                    ctx.Value = (byte)Frame3xReceiveStates.SPEED_CHANNEL;
                    break;
                case Frame3xReceiveStates.SPEED_CHANNEL:
                    ctx.Value = (byte)Frame3xReceiveStates.CURRENT_FREQUENCY;
                    break;
                case Frame3xReceiveStates.CURRENT_FREQUENCY:
                    ctx.Value = (byte)Frame3xReceiveStates.DATA_MARKER;
                    break;
                case Frame3xReceiveStates.DATA_MARKER:
                    ctx.Value = data == (int)FrameMarkers.DataSof ? (byte)Frame3xReceiveStates.SOF_DATA : (byte)Frame3xReceiveStates.SOF_HUNT;
                    break;
                case Frame3xReceiveStates.SOF_DATA:
                    switch ((FrameMarkers)data)
                    {
                        case FrameMarkers.WakeupData:
                            ctx.Value = (byte)Frame3xReceiveStates.BEAM_TYPE;
                            break;
                        case FrameMarkers.Data:
                            ctx.Value = (byte)Frame3xReceiveStates.DATA_LENGTH;
                            break;
                        default:
                            ctx.Value = (byte)Frame3xReceiveStates.SOF_HUNT;
                            break;
                    }
                    break;
                case Frame3xReceiveStates.DATA_LENGTH:
                    if (data == 0)                              // duplicate frame
                    {
                        ctx.State = ParserStates.Completed;
                        ctx.Value = (byte)Frame3xReceiveStates.SOF_HUNT;
                    }
                    else if ((data < MIN_FRAME_SIZE) || (data >= MAX_FRAME_SIZE))   // junk
                    {
                        ctx.State = ParserStates.Incompleted;
                        ctx.Value = (byte)Frame3xReceiveStates.SOF_HUNT;
                    }
                    else
                    {
                        // 9 header bytes precede the payload, so the last payload byte lands at
                        // index length + 8.
                        ctx.DataLength = data + 8;
                        ctx.Value = (byte)Frame3xReceiveStates.DATA;
                    }
                    break;
                case Frame3xReceiveStates.DATA:
                    if (ctx.CurrentIndex > ctx.DataLength)
                    {
                        ctx.Value = (byte)Frame3xReceiveStates.SOF_HUNT;
                        ctx.State = ParserStates.Incompleted;
                    }
                    else if (ctx.CurrentIndex == ctx.DataLength)
                    {
                        ctx.FrameCount++;
                        ctx.State = ParserStates.Completed;
                        ctx.Value = (byte)Frame3xReceiveStates.SOF_HUNT;
                    }
                    break;
                case Frame3xReceiveStates.BEAM_TYPE:
                    ctx.Value = (byte)Frame3xReceiveStates.BEAM_DESTINATION;
                    break;
                case Frame3xReceiveStates.BEAM_DESTINATION:
                    ctx.State = ParserStates.Completed;
                    ctx.Value = (byte)Frame3xReceiveStates.SOF_HUNT;
                    break;
                default:
                    ctx.State = ParserStates.Incompleted;
                    ctx.Value = (byte)Frame3xReceiveStates.SOF_HUNT;
                    break;
            }

            return ctx;
        }

        /// <summary>
        /// Returns null unless the last Parse call completed with buffered bytes. Only the first
        /// CurrentIndex bytes of parserBuffer are used.
        /// </summary>
        public static ZnifferApplication.DataItem GetDataItem(ApiTypes apiType, DateTime timeStamp, FrameDefinition frameDefinition, bool isOutcome, ushort sessionId, ParserCtx parserCtx, byte prev, byte[] parserBuffer)
        {
            ZnifferApplication.DataItem dataItem = null;

            if (parserCtx.CurrentIndex > 0 && parserCtx.State == ParserStates.Completed)
            {
                var xdata = parserBuffer.Take(parserCtx.CurrentIndex).ToArray();
                dataItem = CreateDataItem(apiType, timeStamp, frameDefinition, xdata);
            }

            return dataItem;
        }

        /// <summary>
        /// Layout: [0] start, [1] type, [2..3] big-endian systime, [4] speed/channel, [5] frequency,
        /// [6] data marker, [7] frame type, then the length and the body (data) or the beam bytes.
        /// </summary>
        private static ZnifferApplication.DataItem CreateDataItem(ApiTypes apiType, DateTime timeStamp, FrameDefinition frameDefinition, byte[] data)
        {
            ZnifferApplication.DataItem dataItem = null;

            if (data != null && data.Length > 2)
            {
                dataItem = new ZnifferApplication.DataItem();
                dataItem.ApiType = apiType;
                dataItem.CreatedAt = timeStamp;

                var index = 2;
                if (data.Length > index + 1)
                {
                    dataItem.Systime = (ushort)((data[index++] << 8) + data[index++]);
                }
                if (data.Length > index)
                {
                    dataItem.Speed = (byte)(data[index] & 0x1F);
                    dataItem.Channel = (byte)(data[index++] >> 5);
                }
                if (data.Length > index)
                {
                    dataItem.Frequency = data[index++];
                }

                index++; // data marker
                if (data.Length > index)
                {
                    var frameType = data[index++];
                    if ((frameType == 0x03) && (data.Length > index))
                    {
                        // a zero length is a duplicate: no data
                        if (data[index++] > 0)
                        {
                            dataItem.SetData(data.Skip(index).ToArray());
                        }
                    }
                    if ((frameType == 0x02) && (data.Length > index))
                    {
                        // each beam is counted one by one; ZnifferService sums a run of them
                        dataItem.SetData(data.Skip(index).ToArray());
                        dataItem.WakeUpBeamType = ZnifferApplication.Enums.WakeUpBeamTypes.NONE;
                        dataItem.WakeupCounter = 1;
                    }
                }

                ZnifferFrame4xParser.ParseHeaderWithCrc(frameDefinition, dataItem);
            }
            return dataItem;
        }
    }
}
