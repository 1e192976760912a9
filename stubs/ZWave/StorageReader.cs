// Stand-in for the outside ZWave library: StorageReader, which reads trace files back chunk by chunk.
using System;
using System.IO;
using System.Threading;
using Utils.Events;
using ZWave.Enums;
using ZWave.Layers;

namespace ZWave
{
    public class StorageReader : IDisposable
    {
        private const int MaxChunkLength = 16 * 1024 * 1024;
        private volatile bool _isClosed;

        public event EventHandler<DataSourceResetEventArgs> FileDataSourceReset;
        public event EventHandler<EventArgs<DataChunk>> DataReceived;
        public event EventHandler<DataSourceSetEventArgs> FileDataSourceSet;

        /// <summary>The header of the trace at path; null when the file is not a trace.</summary>
        public static StorageHeader OpenHeader(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                DateTime createdAt;
                return StorageHeader.Read(stream, out createdAt);
            }
        }

        /// <summary>
        /// Reads the trace at path on the calling thread: FileDataSourceReset with its header, then
        /// DataReceived for each record at a byte position in [from, to] (to = 0: up to the end),
        /// then for the attachments stored after that range, and last FileDataSourceSet, also when
        /// stopped by the token or Close. Reading ends at the first broken record.
        /// </summary>
        public void Open(string path, long from, long to, CancellationToken token)
        {
            this._isClosed = false;
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new BinaryReader(new BufferedStream(stream)))
            {
                DateTime createdAt;
                var header = StorageHeader.Read(stream, out createdAt);
                this.FileDataSourceReset?.Invoke(this, new DataSourceResetEventArgs(header));
                DataChunk.previousTimeStamp = DateTime.MinValue;
                reader.BaseStream.Position = Math.Max(from, StorageHeader.Size);
                DataChunk chunk;
                while (!this._isClosed && !token.IsCancellationRequested && (chunk = DataChunk.ReadDataChunk(reader, MaxChunkLength)) != null)
                {
                    if (to <= 0 || chunk.Position <= to || chunk.ApiType == ApiTypes.Attachment)
                        this.DataReceived?.Invoke(this, new EventArgs<DataChunk>(chunk));
                }
            }
            this.FileDataSourceSet?.Invoke(this, new DataSourceSetEventArgs());
        }

        /// <summary>Stops a reading in progress.</summary>
        public void Close()
        {
            this._isClosed = true;
        }

        public void Dispose()
        {
            this.Close();
        }
    }
}
