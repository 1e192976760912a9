using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZWave.Enums;
using ZWave.ZnifferApplication;

namespace ZWaveZniffer.Tests
{
    /// <summary>
    /// The rules the frame parsers rest on, fed byte by byte as FileZnifferService feeds them.
    /// </summary>
    public class ParserTests
    {
        /// <summary>
        /// 13 bytes, with 0x0D, its own length, at index 7 as Singlecast builds it.
        /// </summary>
        private static readonly byte[] Mac = { 0xC0, 0xFF, 0xEE, 0x01, 0x02, 0x41, 0x01, 0x0D, 0x03, 0x20, 0x01, 0xFF, 0x5A };

        // 4.x: SOF, type, systime, speed/channel, frequency, RSSI, data marker, data, length, MAC;
        // 3.x is the same without the RSSI byte.
        private static byte[] Record(string kind, byte length)
        {
            // The 4.x head has ten bytes, the 3.x head nine; both end with the length byte the
            // caller sets.
            var head = kind == "4x"
                ? new byte[] { 0x21, 0x01, 0x12, 0x34, 0x22, 0x01, 0xC8, 0x21, 0x03, length }
                : new byte[] { 0x21, 0x01, 0x12, 0x34, 0x22, 0x01, 0x21, 0x03, length };
            return head.Concat(Mac).ToArray();
        }

        private static byte[] Record(string kind)
        {
            return Record(kind, (byte)Mac.Length);
        }

        private static List<DataItem> Feed(string kind, params byte[][] chunks)
        {
            var ctx = new ParserCtx();
            // Each byte is stored at the index the parser returns; the guard keeps a runaway index
            // inside the 255-byte buffer.
            var buffer = new byte[255];
            var items = new List<DataItem>();
            foreach (var chunk in chunks)
            {
                for (int i = 0; i < chunk.Length; i++)
                {
                    // prev is what this position held before, from an earlier frame; it goes to
                    // GetDataItem with the buffer.
                    byte prev = 0;
                    // isLast marks the last byte of a chunk, not of a frame; a frame still joins
                    // across it.
                    var isLast = i + 1 == chunk.Length;
                    ctx = kind == "4x" ? ZnifferFrame4xParser.Parse(ctx, chunk[i], true, isLast) : ZnifferFrame3xParser.Parse(ctx, chunk[i], isLast);
                    if (buffer.Length > ctx.CurrentIndex)
                    {
                        prev = buffer[ctx.CurrentIndex];
                        buffer[ctx.CurrentIndex++] = chunk[i];
                    }
                    var item = kind == "4x"
                        ? ZnifferFrame4xParser.GetDataItem(ApiTypes.Zniffer, DateTime.Now, null, false, 1, ctx, true, prev, buffer)
                        : ZnifferFrame3xParser.GetDataItem(ApiTypes.Zniffer, DateTime.Now, null, false, 1, ctx, prev, buffer);
                    if (item != null)
                    {
                        items.Add(item);
                    }
                }
            }
            return items;
        }

        [Theory]
        [InlineData("4x")]
        [InlineData("3x")]
        public void CompleteFrame_GivesOneItemWithRadioFieldsAndMacFrame(string kind)
        {
            var item = Assert.Single(Feed(kind, Record(kind)));

            Assert.Equal(Mac, item.DataBuffer);
            // Systime is the two head bytes 0x12 0x34, high byte first.
            Assert.Equal(0x1234, item.Systime);
            Assert.Equal(2, item.Speed);
            Assert.Equal(1, item.Channel);
            Assert.Equal(1, item.Frequency);
            // The 3.x head has no RSSI byte, so its RSSI is 0.
            Assert.Equal(kind == "4x" ? 0xC8 : 0, item.Rssi);
        }

        [Theory]
        [InlineData("4x")]
        [InlineData("3x")]
        public void FrameSplitAcrossChunks_IsJoined(string kind)
        {
            var record = Record(kind);

            // The cut after six bytes falls inside the head.
            var item = Assert.Single(Feed(kind, record.Take(6).ToArray(), record.Skip(6).ToArray()));

            Assert.Equal(Mac, item.DataBuffer);
        }

        [Theory]
        [InlineData("4x", "3x")]
        [InlineData("3x", "4x")]
        public void JunkAndTheOtherFormat_GiveNothing_AndTheNextFrameIsFound(string kind, string other)
        {
            // The junk holds a 0x21 start byte that begins no valid record, so the parser must
            // give it up and keep looking.
            var junk = new byte[] { 0x55, 0x21, 0x07, 0x99 };

            Assert.Empty(Feed(kind, junk, Record(other)));
            // Here the good record follows the junk inside the same chunk.
            var item = Assert.Single(Feed(kind, junk, junk.Concat(Record(kind)).ToArray()));
            Assert.Equal(Mac, item.DataBuffer);
        }

        [Theory]
        [InlineData("4x")]
        [InlineData("3x")]
        public void TooLongFrame_IsDropped(string kind)
        {
            // A declared length of 255 cannot fit the buffer along with the head; that record
            // yields nothing and the next one is still found.
            var items = Feed(kind, Record(kind, 255), Record(kind));

            Assert.Equal(Mac, Assert.Single(items).DataBuffer);
        }

        // PTI frame: version (2: 11-byte header, 3: 18-byte header), start marker, MAC frame,
        // end marker, radio info (received: RSSI, channel, speed, frequency, status).
        [Theory]
        [InlineData(2, 0xF8, 0xF9)]
        [InlineData(3, 0xFC, 0xFD)]
        [InlineData(2, 0xF8, 0x00)]
        public void PtiRadioFrame_GivesMacFrameAndRadioInfo(int version, int start, int end)
        {
            // Only after a receive start marker does the radio info begin with RSSI, so it has
            // five bytes there and four otherwise.
            var isRx = start == 0xF8;
            var info = isRx ? new byte[] { 0xC8, 3, 2, 1, 0 } : new byte[] { 3, 2, 1, 0 };
            // Version 2 is a version byte and ten zeros (11 bytes); version 3 is one and seventeen
            // (18).
            var frame = new[] { (byte)version }.Concat(new byte[version == 2 ? 10 : 17]).Concat(new[] { (byte)start }).Concat(Mac);
            // With end 0 there is neither end marker nor radio info, and channel, speed and RSSI
            // stay 0.
            frame = end == 0 ? frame : frame.Concat(new[] { (byte)end }).Concat(info);

            // 7 is passed as RSSI, yet a radio frame takes RSSI from its radio info only, as the
            // zero expected without it shows.
            var item = PtiFrameParser.GetDataItem(ApiTypes.PTI, DateTime.Now, null, 7, frame.ToArray());

            Assert.Equal(ApiTypes.PTI, item.ApiType);
            Assert.Equal(Mac, item.DataBuffer);
            Assert.Equal(end == 0 ? 0 : 3, item.Channel);
            Assert.Equal(end == 0 ? 0 : 2, item.Speed);
            Assert.Equal(isRx && end != 0 ? 0xC8 : 0, item.Rssi);
        }

        [Fact]
        public void PtiOtherFrame_IsAMsgCommandShownRaw()
        {
            var frame = new byte[] { 0x01, 0x48, 0x65, 0x6C, 0x6C, 0x6F };

            // With 0x01 first the frame is no radio frame; it is kept whole and keeps the RSSI
            // argument.
            var item = PtiFrameParser.GetDataItem(ApiTypes.Pti, DateTime.Now, null, 7, frame);

            Assert.Equal(ApiTypes.MsgCommand_V1, item.ApiType);
            Assert.Equal(frame, item.DataBuffer);
            Assert.Equal(HeaderStore.H_OTHER, item.HeaderType);
            Assert.Equal(7, item.Rssi);
        }
    }
}
