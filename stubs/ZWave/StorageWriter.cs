// Stand-in for the outside ZWave library: StorageWriter, which writes trace files (header, then one record per chunk).
using System;
using System.IO;
using ZWave.Enums;
using ZWave.Layers;

namespace ZWave
{
    public class StorageWriter : IDisposable
    {
        private readonly object _lock = new object();
        private FileStream _stream;
        private BinaryWriter _writer;

        public DateTime CreatedAt { get; private set; }

        /// <summary>Size of the open file so far, header included.</summary>
        public long TotalBytes { get; private set; }

        /// <summary>Creates (or truncates) the trace file at path and writes its header.</summary>
        public void Open(string path, StorageHeader header)
        {
            lock (this._lock)
            {
                this.Close();
                this.CreatedAt = DateTime.Now;
                this._stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                this._writer = new BinaryWriter(this._stream);
                this._writer.Write((header ?? new StorageHeader()).ToBytes(this.CreatedAt));
                this._writer.Flush();
                this.TotalBytes = this._stream.Length;
            }
        }

        /// <summary>Appends the chunk's record; flushed at once so the file can be read or copied while capturing.</summary>
        public void Write(DataChunk chunk)
        {
            lock (this._lock)
            {
                chunk.WriteTo(this._writer);
                this._writer.Flush();
                this.TotalBytes += chunk.RecordLength;
            }
        }

        public void Close()
        {
            lock (this._lock)
            {
                if (this._writer != null)
                {
                    this._writer.Flush();
                    this._writer.Dispose();
                    this._writer = null;
                    this._stream = null;
                }
            }
        }

        public void Dispose()
        {
            this.Close();
        }

        /// <summary>Rewrites the header of the existing trace fileName in place; its creation time is kept.</summary>
        public static void SaveHeader(string fileName, StorageHeader header)
        {
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                DateTime createdAt;
                if (StorageHeader.Read(stream, out createdAt) == null)
                    throw new IOException(fileName + " is not a trace file.");
                var bytes = (header ?? new StorageHeader()).ToBytes(createdAt);
                stream.Position = 0;
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Appends the attachments to the trace fileName as Attachment chunks of sessionId, stored
        /// without a time of their own. Read later, they add to (or, for a session name, replace)
        /// what earlier attachments held.
        /// </summary>
        public static void SetAttachments(string fileName, byte sessionId, StorageAttachment[] attachments)
        {
            using (var stream = new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
            using (var writer = new BinaryWriter(stream))
            {
                foreach (var attachment in attachments)
                    new DataChunk(attachment.GetData(), sessionId, false, ApiTypes.Attachment, DateTime.MinValue).WriteTo(writer);
            }
        }
    }
}
