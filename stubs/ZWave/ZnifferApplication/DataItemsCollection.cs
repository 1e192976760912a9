// Stand-in for the outside ZWave library: the frame store of a trace, kept in a backing file.
using System;
using System.Collections.Generic;
using System.IO;
using Utils;
using ZWave.Enums;
using ZWave.ZnifferApplication.Enums;

namespace ZWave.ZnifferApplication
{
    /// <summary>
    /// Items are appended to the file as records; a position is an item's index in the store
    /// (IntRef.Value), and the index maps it to the record's offset. GetItem reads a new DataItem
    /// back from its record.
    /// </summary>
    public class DataItemsCollection
    {
        private readonly object _lock = new object();
        private readonly List<long> _offsets = new List<long>();
        private FileStream _stream;
        private BinaryWriter _writer;
        private BinaryReader _reader;
        private DataItem _lastAdded;

        public DataItemsCollection(string file)
        {
            _stream = new FileStream(file, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            _writer = new BinaryWriter(_stream);
            _reader = new BinaryReader(_stream);
        }

        public DataItem Add(DataItem item)
        {
            lock (_lock)
            {
                item.Position = _offsets.Count;
                _offsets.Add(_stream.Seek(0, SeekOrigin.End));
                Write(item);
                _writer.Flush();
                _lastAdded = item;
                return item;
            }
        }

        public DataItem GetItem(IntRef r)
        {
            lock (_lock)
            {
                if (r == null || _stream == null || r.Value < 0 || r.Value >= _offsets.Count)
                {
                    return null;
                }
                _stream.Seek(_offsets[r.Value], SeekOrigin.Begin);
                return Read();
            }
        }

        /// <summary>The position the next added item gets.</summary>
        public int GetCurrrentPosition()
        {
            lock (_lock)
            {
                return _offsets.Count;
            }
        }

        public DataItem GetLastAddedItem()
        {
            return _lastAdded;
        }

        /// <summary>Int32.MaxValue while the store is empty.</summary>
        public int GetLastAddedPosition()
        {
            lock (_lock)
            {
                return _offsets.Count > 0 ? _offsets.Count - 1 : Int32.MaxValue;
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                _offsets.Clear();
                _lastAdded = null;
                _stream?.SetLength(0);
            }
        }

        public void Close()
        {
            lock (_lock)
            {
                _offsets.Clear();
                _lastAdded = null;
                _stream?.Dispose();
                _stream = null;
            }
        }

        private void Write(DataItem item)
        {
            _writer.Write((int)item.ApiType);
            _writer.Write(item.CreatedAt.ToBinary());
            _writer.Write(item.Systime);
            _writer.Write(item.Speed);
            _writer.Write(item.Channel);
            _writer.Write(item.Frequency);
            _writer.Write(item.Rssi);
            _writer.Write(item.HeaderType);
            _writer.Write((byte)item.WakeUpBeamType);
            _writer.Write(item.WakeupCounter);
            _writer.Write(item.LineNo);
            _writer.Write(item.Position);
            WriteBytes(item.DataBuffer);
            WriteBytes(ReferenceEquals(item.Store, item.DataBuffer) ? null : item.Store);
            _writer.Write(item.Extensions.Count);
            foreach (var extension in item.Extensions)
            {
                _writer.Write((byte)extension.Key);
                WriteBytes(extension.Value);
            }
            var span = item.Span as SpanRecord;
            _writer.Write(span != null);
            if (span != null)
            {
                _writer.Write(span.SyncId);
                WriteBytes(span.ReceiverValue);
                WriteBytes(span.SenderValue);
            }
        }

        private DataItem Read()
        {
            var item = new DataItem
            {
                ApiType = (ApiTypes)_reader.ReadInt32(),
                CreatedAt = DateTime.FromBinary(_reader.ReadInt64()),
                Systime = _reader.ReadUInt16(),
                Speed = _reader.ReadByte(),
                Channel = _reader.ReadByte(),
                Frequency = _reader.ReadByte(),
                Rssi = _reader.ReadByte(),
                HeaderType = _reader.ReadByte(),
                WakeUpBeamType = (WakeUpBeamTypes)_reader.ReadByte(),
                WakeupCounter = _reader.ReadUInt16(),
                LineNo = _reader.ReadInt32(),
                Position = _reader.ReadInt32()
            };
            item.SetData(ReadBytes());
            var store = ReadBytes();
            if (store != null)
            {
                item.Store = store;
            }
            var count = _reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var type = (DataItemExtensionTypes)_reader.ReadByte();
                item.AddExtension(type, ReadBytes());
            }
            if (_reader.ReadBoolean())
            {
                item.Span = new SpanRecord(_reader.ReadInt32(), ReadBytes(), ReadBytes());
            }
            return item;
        }

        private void WriteBytes(byte[] data)
        {
            _writer.Write(data == null ? -1 : data.Length);
            if (data != null)
            {
                _writer.Write(data);
            }
        }

        private byte[] ReadBytes()
        {
            var length = _reader.ReadInt32();
            return length < 0 ? null : _reader.ReadBytes(length);
        }
    }
}
