/*
 * Splits a raw zniffer byte stream into frames and turns each completed frame into a DataItem.
 * Parse is a byte-at-a-time state machine. The receive state lives in the context's Value as a
 * Frame4xReceiveStates byte, and the outcome lives in its State, which shows Started,
 * StartedHasRemnant, Completed or Incompleted for one call and is cleared on the next. Parse never
 * advances CurrentIndex; it only resets it and compares it with DataLength. After a Completed
 * call, GetDataItem builds the item and ParseHeaderWithCrc classifies its header, before the next
 * Parse call resets the indexes.
 */
using System;
using System.Linq;
using Utils;
using ZWave.Enums;
using ZWave.Xml.FrameHeader;
using ZnifferApplication = ZWave.ZnifferApplication;

namespace ZWaveZniffer
{
    public static class ZnifferFrame4xParser
    {
        #region Fields

        /// <summary>
        /// A data frame's length byte must lie between 3 and 254; a length of 0 is handled
        /// separately.
        /// </summary>
        private static readonly int MIN_FRAME_SIZE = 3;
        private static readonly int MAX_FRAME_SIZE = 255;

        #endregion
        #region Enums

        /// <summary>
        /// Each state names the byte Parse expects next. A data frame is 0x21, 0x01, two timestamp
        /// bytes, speed/channel, frequency and an optional RSSI byte. It then has 0x21 followed by
        /// either 0x03 with a length and payload, or 0x02 with a beam type and destination. A
        /// wake-up start is 0x21, 0x04, the timestamp, speed/channel, frequency, RSSI, beam type,
        /// destination and version, plus one home id hash byte when the version is 1. A wake-up
        /// stop is 0x21, 0x05, the timestamp, RSSI and a two-byte count.
        /// </summary>
        private enum Frame4xReceiveStates
        {
            SOF_HUNT = 0x0,
            TYPE = 0x1,
            TIME_STAMP_1 = 2,
            TIME_STAMP_2 = 3,
            WAKE_UP_START_TIME_STAMP_1 = 4,
            WAKE_UP_START_TIME_STAMP_2 = 5,
            WAKE_UP_STOP_TIME_STAMP_1 = 6,
            WAKE_UP_STOP_TIME_STAMP_2 = 7,
            SPEED_CHANNEL = 8,
            WAKE_UP_START_SPEED_CHANNEL = 9,
            CURRENT_FREQUENCY = 10,
            WAKE_UP_START_CURRENT_FREQUENCY = 11,
            RSSI = 12,
            WAKE_UP_START_RSSI = 13,
            DATA_MARKER = 14,
            SOF_DATA = 15,
            DATA_LENGTH = 16,
            DATA = 17,
            BEAM_TYPE = 18,
            WAKE_UP_START_BEAM_TYPE = 19,
            BEAM_DESTINATION = 20,
            WAKE_UP_START_BEAM_DESTINATION = 21,
            WAKE_UP_START_BEAM_VERSION = 22,
            WAKE_UP_START_HOME_ID_HASH = 23,
            WAKE_UP_STOP_RSSI = 24,
            WAKE_UP_STOP_COUNT_1 = 25,
            WAKE_UP_STOP_COUNT_2 = 26,
            COMPLETED = 27,
        }
        /// <summary>
        /// DataSof starts both a frame and its data section; the other markers follow it as type
        /// bytes.
        /// </summary>
        private enum FrameMarkers
        {
            DataSof = 0x21,
            WakeupData = 0x02,
            WakeupStart = 0x04,
            WakeupStop = 0x05,
            Sof = 0x01,
            Data = 0x03
        }

        #endregion

        /// <summary>
        /// Consumes one byte and returns the updated context, which the caller passes to the next
        /// call. hasRssi adds an RSSI byte to data frames. isLastInDataChunk lets buffered bytes
        /// that have no frame start be reported as Incompleted at the end of a chunk.
        /// </summary>
        public static ParserCtx Parse(ParserCtx context, byte data, bool hasRssi, bool isLastInDataChunk)
        {
            var ctx = context;

            switch (ctx.State)
            {
                // The outcome of the previous call is cleared first, so the caller sees each of
                // these states for exactly one byte.
                case ParserStates.StartedHasRemnant:
                    {
                        ctx.RemnantIndex = 0;
                        ctx.State = ParserStates.Started;
                        break;
                    }
                case ParserStates.Completed:
                    {
                        ctx.CurrentIndex = 0;
                        ctx.RemnantIndex = 0;
                        ctx.State = ParserStates.None;
                        break;
                    }
                case ParserStates.Incompleted:
                    {
                        ctx.CurrentIndex = 0;
                        ctx.RemnantIndex = 0;
                        ctx.State = ParserStates.None;
                        break;
                    }
            }

            switch ((Frame4xReceiveStates)ctx.Value)
            {
                case Frame4xReceiveStates.SOF_HUNT:
                    if (data == (int)FrameMarkers.DataSof) // SOF
                    {
                        // Bytes buffered before this start marker belong to no frame. Their count
                        // goes to RemnantIndex so the caller can deal with them before the new
                        // frame.
                        if (ctx.State == ParserStates.None && ctx.CurrentIndex > 0)
                        {
                            ctx.RemnantIndex = ctx.CurrentIndex;
                            ctx.State = ParserStates.StartedHasRemnant;
                        } else
                        {
                            ctx.RemnantIndex = 0;
                            ctx.State = ParserStates.Started;
                        }

                        // The new frame is counted from this marker.
                        ctx.CurrentIndex = 0;
                        ctx.Value = (byte)Frame4xReceiveStates.TYPE;
                    }
                    else if (ctx.State == ParserStates.None && ctx.CurrentIndex > 0 && isLastInDataChunk)
                    {
                        // Leftover bytes at the end of a chunk, with no frame in progress, are
                        // flagged so the caller learns they do not form a frame.
                        ctx.State = ParserStates.Incompleted;
                    }
                    break;
                case Frame4xReceiveStates.TYPE:
                    switch ((FrameMarkers)data)
                    {
                        case FrameMarkers.WakeupStart:
                            ctx.Value = (byte)Frame4xReceiveStates.WAKE_UP_START_TIME_STAMP_1;
                            break;
                        case FrameMarkers.WakeupStop:
                            ctx.Value = (byte)Frame4xReceiveStates.WAKE_UP_STOP_TIME_STAMP_1;
                            break;
                        case FrameMarkers.Sof:
                            ctx.Value = (byte)Frame4xReceiveStates.TIME_STAMP_1;
                            break;
                        default:
                            // stray byte - back to SOF_HUNT state
                            ctx.Value = (byte)Frame4xReceiveStates.SOF_HUNT;
                            break;
                    }
                    break;
                case Frame4xReceiveStates.TIME_STAMP_1:
                    ctx.Value = (byte)Frame4xReceiveStates.TIME_STAMP_2;
                    break;
                case Frame4xReceiveStates.WAKE_UP_START_TIME_STAMP_1:
                    ctx.Value = (byte)Frame4xReceiveStates.WAKE_UP_START_TIME_STAMP_2;
                    break;
                case Frame4xReceiveStates.WAKE_UP_STOP_TIME_STAMP_1:
                    ctx.Value = (byte)Frame4xReceiveStates.WAKE_UP_STOP_TIME_STAMP_2;
                    break;
                case Frame4xReceiveStates.TIME_STAMP_2:
                    ctx.Value = (byte)Frame4xReceiveStates.SPEED_CHANNEL;
                    break;
                case Frame4xReceiveStates.WAKE_UP_START_TIME_STAMP_2:
                    ctx.Value = (byte)Frame4xReceiveStates.WAKE_UP_START_SPEED_CHANNEL;
                    break;
                case Frame4xReceiveStates.WAKE_UP_STOP_TIME_STAMP_2:
                    // Wake-up stop frames carry no speed/channel or frequency byte and go straight
                    // to RSSI.
                    ctx.Value = (byte)Frame4xReceiveStates.WAKE_UP_STOP_RSSI;
                    break;
                case Frame4xReceiveStates.WAKE_UP_STOP_RSSI:
                    ctx.Value = (byte)Frame4xReceiveStates.WAKE_UP_STOP_COUNT_1;
                    break;
                case Frame4xReceiveStates.WAKE_UP_STOP_COUNT_1:
                    ctx.Value = (byte)Frame4xReceiveStates.WAKE_UP_STOP_COUNT_2;
                    break;
                case Frame4xReceiveStates.WAKE_UP_STOP_COUNT_2:
                    ctx.State = ParserStates.Completed;
                    ctx.Value = (byte)Frame4xReceiveStates.SOF_HUNT;
                    break;
                case Frame4xReceiveStates.SPEED_CHANNEL:
                    ctx.Value = (byte)Frame4xReceiveStates.CURRENT_FREQUENCY;
                    break;
                case Frame4xReceiveStates.WAKE_UP_START_SPEED_CHANNEL:
                    ctx.Value = (byte)Frame4xReceiveStates.WAKE_UP_START_CURRENT_FREQUENCY;
                    break;
                case Frame4xReceiveStates.CURRENT_FREQUENCY:
                    // Without RSSI, the data marker follows the frequency byte directly.
                    ctx.Value = hasRssi ? (byte)Frame4xReceiveStates.RSSI : (byte)Frame4xReceiveStates.DATA_MARKER;
                    break;
                case Frame4xReceiveStates.WAKE_UP_START_CURRENT_FREQUENCY:
                    // Wake-up start frames always have an RSSI byte here, regardless of hasRssi.
                    ctx.Value = (byte)Frame4xReceiveStates.WAKE_UP_START_RSSI;
                    break;
                case Frame4xReceiveStates.RSSI:
                    ctx.Value = (byte)Frame4xReceiveStates.DATA_MARKER;
                    break;
                case Frame4xReceiveStates.WAKE_UP_START_RSSI:
                    ctx.Value = (byte)Frame4xReceiveStates.WAKE_UP_START_BEAM_TYPE;
                    break;
                case Frame4xReceiveStates.DATA_MARKER:
                    // Any byte other than a second 0x21 abandons the frame. State keeps its
                    // current value, so the frame is not reported as Incompleted.
                    ctx.Value = data == (int)FrameMarkers.DataSof ? (byte)Frame4xReceiveStates.SOF_DATA : (byte)Frame4xReceiveStates.SOF_HUNT;
                    break;
                case Frame4xReceiveStates.SOF_DATA:
                    switch ((FrameMarkers)data)
                    {
                        case FrameMarkers.WakeupData:
                            ctx.Value = (byte)Frame4xReceiveStates.BEAM_TYPE;
                            break;
                        case FrameMarkers.Data:
                            ctx.Value = (byte)Frame4xReceiveStates.DATA_LENGTH;
                            break;
                        default:
                            // stray byte - do nothing, back to SOF_HUNT state
                            ctx.Value = (byte)Frame4xReceiveStates.SOF_HUNT;
                            break;
                    }
                    break;
                case Frame4xReceiveStates.DATA_LENGTH:
                    if (data == 0)                              // duplicate frame
                    {
                        ctx.State = ParserStates.Completed;
                        ctx.Value = (byte)Frame4xReceiveStates.SOF_HUNT;
                    }
                    else if ((data < MIN_FRAME_SIZE) || (data >= MAX_FRAME_SIZE))   // junk
                    {
                        ctx.State = ParserStates.Incompleted;
                        ctx.Value = (byte)Frame4xReceiveStates.SOF_HUNT;
                    }
                    else
                    {
                        // The length byte counts only the payload. DataLength adds a fixed 8 (9
                        // with RSSI) for the frame's leading bytes, and the frame completes when
                        // CurrentIndex reaches it. Example: length 10 gives 18, or 19 with RSSI.
                        ctx.DataLength = hasRssi ? data + 9 : data + 8;
                        ctx.Value = (byte)Frame4xReceiveStates.DATA;
                    }
                    break;
                case Frame4xReceiveStates.DATA:
                    // Going past the target means the count no longer matches the length byte, so
                    // the frame is reported as Incompleted. Below the target nothing changes and
                    // bytes keep accumulating.
                    if (ctx.CurrentIndex > ctx.DataLength)
                    {
                        ctx.Value = (byte)Frame4xReceiveStates.SOF_HUNT;
                        ctx.State = ParserStates.Incompleted;
                    }
                    else if (ctx.CurrentIndex == ctx.DataLength)
                    {
                        // Only frames that end here are counted in FrameCount; zero-length, beam
                        // and wake-up frames complete without incrementing it.
                        ctx.FrameCount++;
                        ctx.State = ParserStates.Completed;
                        ctx.Value = (byte)Frame4xReceiveStates.SOF_HUNT;
                    }
                    break;
                case Frame4xReceiveStates.BEAM_TYPE:
                    ctx.Value = (byte)Frame4xReceiveStates.BEAM_DESTINATION;
                    break;
                case Frame4xReceiveStates.WAKE_UP_START_BEAM_TYPE:
                    ctx.Value = (byte)Frame4xReceiveStates.WAKE_UP_START_BEAM_DESTINATION;
                    break;
                case Frame4xReceiveStates.BEAM_DESTINATION:
                    // A beam inside a data frame ends after its destination byte.
                    ctx.State = ParserStates.Completed;
                    ctx.Value = (byte)Frame4xReceiveStates.SOF_HUNT;
                    break;
                case Frame4xReceiveStates.WAKE_UP_START_BEAM_DESTINATION:
                    ctx.Value = (byte)Frame4xReceiveStates.WAKE_UP_START_BEAM_VERSION;
                    break;
                case Frame4xReceiveStates.WAKE_UP_START_BEAM_VERSION:
                    // Version 1 adds one more byte; any other version ends the frame here.
                    if (data == 1)
                    {
                        ctx.Value = (byte)Frame4xReceiveStates.WAKE_UP_START_HOME_ID_HASH;
                    }
                    else
                    {
                        ctx.State = ParserStates.Completed;
                        ctx.Value = (byte)Frame4xReceiveStates.SOF_HUNT;
                    }
                    break;
                case Frame4xReceiveStates.WAKE_UP_START_HOME_ID_HASH:
                    ctx.State = ParserStates.Completed;
                    ctx.Value = (byte)Frame4xReceiveStates.SOF_HUNT;
                    break;
                default:
                    // Any Value outside the enumeration is reported as Incompleted, and hunting
                    // for a frame start begins again.
                    ctx.State = ParserStates.Incompleted;
                    ctx.Value = (byte)Frame4xReceiveStates.SOF_HUNT;
                    break;
            }

            return ctx;
        }

        public static ZnifferApplication.DataItem GetDataItem(ApiTypes apiType, DateTime timeStamp, FrameDefinition frameDefinition, bool isOutcome, ushort sessionId, ParserCtx parserCtx, bool hasRssi, byte prev, byte[] parserBuffer)
        {
            ZnifferApplication.DataItem dataItem = null;

            // Only the Completed outcome of the latest Parse call, with bytes buffered, yields an
            // item. The first CurrentIndex bytes of parserBuffer are copied, so later writes into
            // the buffer do not affect the item.
            if (parserCtx.CurrentIndex > 0 && parserCtx.State == ParserStates.Completed)
            {
                dataItem = CreateDataItem(apiType, timeStamp, frameDefinition, isOutcome, sessionId, hasRssi, parserBuffer.Take(parserCtx.CurrentIndex).ToArray());
            }

            return dataItem;
        }

        /// <summary>
        /// Decodes a buffered frame in which byte 0 is the start marker and byte 1 is the frame
        /// type. Later fields are read in order while bytes remain, so a short frame leaves them at
        /// their defaults. Returns null for two bytes or fewer.
        /// </summary>
        private static ZnifferApplication.DataItem CreateDataItem(ApiTypes apiType, DateTime timeStamp, FrameDefinition frameDefinition, bool isOutcome, ushort sessionId, bool hasRssi, byte[] data)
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
                    // Read big-endian: bytes 0x01, 0x2C give Systime 300.
                    dataItem.Systime = (ushort)((data[index++] << 8) + data[index++]);
                }
                if (data[1] != (byte)FrameMarkers.WakeupStop)
                {
                    if (data.Length > index)
                    {
                        // [frequency speed]
                        dataItem.Speed = (byte)(data[index] & 0x1F);
                        // The low five bits are the speed and the top three the channel; for
                        // example, 0x41 gives speed 1 and channel 2.
                        dataItem.Channel = (byte)(data[index++] >> 5);
                    }
                    if (data.Length > index)
                    {
                        dataItem.Frequency = data[index++];
                    }
                }
                if (data.Length > index)
                {
                    if (hasRssi)
                    {
                        // RSSI is read only when hasRssi is set; otherwise that position is left
                        // for the next field.
                        dataItem.Rssi = data[index++];
                    }
                }

                if (data[1] == (byte)(FrameMarkers.Sof)) // data
                {
                    // based on the mode it can be data or mpdu
                    index++;
                    // The increment above skips the second 0x21 marker, so the next byte is the
                    // section type.
                    if (data.Length > index)
                    {
                        var frameType = data[index++];
                        if ((frameType == (byte)FrameMarkers.Data) && (data.Length > index))
                        {
                            var gfskFrame = data[index++];
                            // The byte after 0x03 is the payload length. A zero length, which
                            // Parse treats as a duplicate frame, leaves the item without data.
                            if (gfskFrame > 0)
                            {
                                dataItem.SetData(data.Skip(index).ToArray());
                            }
                        }
                        if ((frameType == (byte)FrameMarkers.WakeupData) && (data.Length > index))
                        {
                            dataItem.SetData(data.Skip(index).ToArray());
                            dataItem.WakeUpBeamType = ZnifferApplication.Enums.WakeUpBeamTypes.Beam;
                            // A beam inside a data frame counts as a single wake-up beam. The
                            // nonzero counter also keeps ParseHeaderWithCrc from treating it as a
                            // data frame.
                            dataItem.WakeupCounter = 1;
                        }
                    }
                }
                else if (data[1] == (byte)(FrameMarkers.WakeupStart)) // wake up start
                {
                    dataItem.SetData(data.Skip(index).ToArray());
                    dataItem.WakeUpBeamType = ZnifferApplication.Enums.WakeUpBeamTypes.WakeUpStart;
                    dataItem.WakeupCounter = 1; // emulate zniffer behavior
                }
                else if(data[1] == (byte)(FrameMarkers.WakeupStop)) // wake up stop
                {
                    dataItem.SetData(data.Skip(index).ToArray());
                    dataItem.WakeUpBeamType = ZnifferApplication.Enums.WakeUpBeamTypes.WakeUpStop;
                    // The counter is read only when exactly two bytes remain after the fields
                    // already read; for example, 0x00, 0x64 gives 100. These two bytes are also
                    // part of the data set above.
                    if (data.Length == index + 2)
                    {
                        dataItem.WakeupCounter = (ushort)((data[index++] << 8) + data[index++]);
                    }
                }

                // Runs for every item built here, so HeaderType is set before the item is returned
                // whenever a frame definition is given.
                ParseHeaderWithCrc(frameDefinition, dataItem);
            }
            return dataItem;
        }

        /// <summary>
        /// Sets HeaderType: data frames are checked against the frame definition, and wake-up items
        /// get a wake-up type from their beam type. Does nothing when frameDefinition is null.
        /// </summary>
        internal static void ParseHeaderWithCrc(FrameDefinition frameDefinition, ZnifferApplication.DataItem dataItem)
        {
            if (frameDefinition != null)
            {
                // A zero WakeupCounter marks an ordinary data frame, which is checked against the
                // header definitions.
                if (dataItem != null && dataItem.WakeupCounter == 0) // data item, no wake up
                {
                    Header header = null;
                    // Speed values 0 and 1 map to 1; higher values map to 2.
                    var speed = (byte)(dataItem.Speed > 0x01 ? 0x02 : 0x01);
                    byte bfs = 0;
                    // Speed 3 always uses 2. Other speeds take the frequency's entry in
                    // FrequencyHeaders, or 0 when it has none.
                    if (dataItem.Speed == 0x03)
                    {
                        bfs = 0x02;
                    }
                    else if (frameDefinition.FrequencyHeaders.ContainsKey(dataItem.Frequency))
                    {
                        bfs = frameDefinition.FrequencyHeaders[dataItem.Frequency];
                    }
                    // A failed check marks the item H_CRC_FALSE and stops there; a passing check
                    // with no matching header gives H_UNKNOWN.
                    if (!frameDefinition.ParseHeaderWithCrc(dataItem.DataBuffer, speed, bfs, ref header))
                    {
                        dataItem.HeaderType = ZnifferApplication.HeaderStore.H_CRC_FALSE;
                        return;
                    }
                    if (header != null)
                    {
                        dataItem.HeaderType = header.Key;
                    }
                    else
                    {
                        dataItem.HeaderType = ZnifferApplication.HeaderStore.H_UNKNOWN;
                    }
                }
                else if (dataItem.WakeUpBeamType == ZnifferApplication.Enums.WakeUpBeamTypes.WakeUpStart) // wake-up start
                {
                    dataItem.HeaderType = ZnifferApplication.HeaderStore.H_WAKEUP_START;
                }
                else if (dataItem.WakeUpBeamType == ZnifferApplication.Enums.WakeUpBeamTypes.WakeUpStop) // wake-up stop
                {
                    dataItem.HeaderType = ZnifferApplication.HeaderStore.H_WAKEUP_STOP;
                }
                else
                {
                    // Any other item with a nonzero counter, such as a beam inside a data frame,
                    // gets H_WAKEUP.
                    dataItem.HeaderType = ZnifferApplication.HeaderStore.H_WAKEUP;
                }
            }
        }
    }
}
