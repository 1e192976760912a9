using System;
using ZWave.Enums;
using ZWave.Xml.FrameHeader;
using ZnifferApplication = ZWave.ZnifferApplication;

namespace ZWaveZniffer
{
    /// <summary>
    /// Legacy (3.x) capture stream: its records are the 4.x records without the RSSI byte, so the
    /// 4.x state machine reads them with hasRssi off.
    /// </summary>
    public static class ZnifferFrame3xParser
    {
        public static ParserCtx Parse(ParserCtx context, byte data, bool isLastInDataChunk)
        {
            return ZnifferFrame4xParser.Parse(context, data, false, isLastInDataChunk);
        }

        public static ZnifferApplication.DataItem GetDataItem(ApiTypes apiType, DateTime timeStamp, FrameDefinition frameDefinition, bool isOutcome, ushort sessionId, ParserCtx parserCtx, byte prev, byte[] parserBuffer)
        {
            return ZnifferFrame4xParser.GetDataItem(apiType, timeStamp, frameDefinition, isOutcome, sessionId, parserCtx, false, prev, parserBuffer);
        }
    }
}
