// Stand-in for the outside ZWave library: DataChunk, one block of bytes read from or written to a port, and its trace file record.
using System;
using System.IO;
using ZWave.Enums;

namespace ZWave.Layers
{
    /// <summary>
    /// Record in a trace file: marker, time ticks, session id, direction, API type, length, header
    /// check byte, then the bytes. A record stored with time 0 takes the time of the record read
    /// before it (previousTimeStamp).
    /// </summary>
    public class DataChunk
    {
        private const byte Marker = 0xC3;
        internal const int RecordHeaderLength = 18;

        /// <summary>Time of the chunk read last by ReadDataChunk; given to records stored without a time.</summary>
        public static DateTime previousTimeStamp = DateTime.MinValue;

        private readonly byte[] _data;

        public DataChunk(byte[] data, ushort sessionId, bool isOutcome, ApiTypes apiType)
            : this(data, sessionId, isOutcome, apiType, DateTime.Now)
        {
        }

        public DataChunk(byte[] data, ushort sessionId, bool isOutcome, ApiTypes apiType, DateTime timeStamp)
        {
            this._data = data;
            this.SessionId = sessionId;
            this.IsOutcome = isOutcome;
            this.ApiType = apiType;
            this.TimeStamp = timeStamp;
        }

        public ApiTypes ApiType { get; set; }
        public ushort SessionId { get; private set; }
        public bool IsOutcome { get; private set; }
        public DateTime TimeStamp { get; private set; }
        /// <summary>Byte offset of the record in the trace file it was read from.</summary>
        public long Position { get; private set; }

        public byte[] GetDataBuffer()
        {
            return this._data;
        }

        internal int RecordLength
        {
            get { return RecordHeaderLength + (this._data == null ? 0 : this._data.Length); }
        }

        internal void WriteTo(BinaryWriter writer)
        {
            var header = new byte[RecordHeaderLength];
            header[0] = Marker;
            BitConverter.GetBytes(this.TimeStamp.Ticks).CopyTo(header, 1);
            BitConverter.GetBytes(this.SessionId).CopyTo(header, 9);
            header[11] = (byte)(this.IsOutcome ? 1 : 0);
            header[12] = (byte)this.ApiType;
            BitConverter.GetBytes(this._data == null ? 0 : this._data.Length).CopyTo(header, 13);
            header[17] = HeaderCheck(header);
            writer.Write(header);
            if (this._data != null)
                writer.Write(this._data);
        }

        private static byte HeaderCheck(byte[] header)
        {
            byte check = 0x5A;
            for (int i = 0; i < RecordHeaderLength - 1; i++)
                check = (byte)((check << 1 | check >> 7) ^ header[i]);
            return check;
        }

        /// <summary>
        /// Reads the record at the reader's position. Returns null when no valid record starts
        /// there (end of stream, wrong marker or check byte, data longer than maxLength or past the
        /// end); the stream position is then undefined.
        /// </summary>
        public static DataChunk ReadDataChunk(BinaryReader reader, int maxLength)
        {
            var stream = reader.BaseStream;
            long position = stream.Position;
            if (stream.Length - position < RecordHeaderLength)
                return null;
            var header = reader.ReadBytes(RecordHeaderLength);
            if (header.Length < RecordHeaderLength || header[0] != Marker || header[17] != HeaderCheck(header))
                return null;
            long ticks = BitConverter.ToInt64(header, 1);
            int length = BitConverter.ToInt32(header, 13);
            if (ticks < 0 || ticks > DateTime.MaxValue.Ticks || length < 0 || length > maxLength || stream.Length - stream.Position < length)
                return null;
            var data = reader.ReadBytes(length);
            var timeStamp = ticks == 0 ? previousTimeStamp : new DateTime(ticks);
            previousTimeStamp = timeStamp;
            return new DataChunk(data, BitConverter.ToUInt16(header, 9), (header[11] & 1) != 0, (ApiTypes)header[12], timeStamp)
            {
                Position = position
            };
        }
    }
}
