// Stand-in for the outside ZWave library: the transport client contract and the client base that reports every chunk.
using System;
using System.Diagnostics;
using Utils;
using ZWave.Enums;

namespace ZWave.Layers
{
    public interface ITransportClient : IDisposable
    {
        ushort SessionId { get; }
        IDataSource DataSource { get; }
        bool IsOpen { get; }
        Action<DataChunk> ReceiveDataCallback { get; set; }
        CommunicationStatuses Connect(IDataSource dataSource);
        void Disconnect();
        int WriteData(byte[] data);
    }

    /// <summary>
    /// Wraps bytes read or written into DataChunks of the client's session and API type, passes
    /// them to the layer (transmitted) and read ones to ReceiveDataCallback, and traces them unless
    /// SuppressDebugOutput is set.
    /// </summary>
    public abstract class TransportClientBase : ITransportClient
    {
        private readonly Action<DataChunk> _transmitted;

        protected TransportClientBase(ushort sessionId, ApiTypes apiType, Action<DataChunk> transmitted)
        {
            this.SessionId = sessionId;
            this.ApiType = apiType;
            this._transmitted = transmitted;
        }

        public ushort SessionId { get; private set; }
        public ApiTypes ApiType { get; private set; }
        public IDataSource DataSource { get; protected set; }
        public bool SuppressDebugOutput { get; set; }
        public Action<DataChunk> ReceiveDataCallback { get; set; }
        public abstract bool IsOpen { get; }

        public abstract CommunicationStatuses Connect(IDataSource dataSource);
        public abstract void Disconnect();

        /// <summary>Writes data; returns the number of bytes written (0 when not connected).</summary>
        public int WriteData(byte[] data)
        {
            int written = this.WriteInner(data);
            if (written > 0)
                this.Report(data, written, true);
            return written;
        }

        protected abstract int WriteInner(byte[] data);

        /// <summary>Called by the reading thread with the bytes just read.</summary>
        protected void OnDataRead(byte[] buffer, int count)
        {
            var chunk = this.Report(buffer, count, false);
            this.ReceiveDataCallback?.Invoke(chunk);
        }

        private DataChunk Report(byte[] buffer, int count, bool isOutcome)
        {
            var data = new byte[count];
            Array.Copy(buffer, data, count);
            var chunk = new DataChunk(data, this.SessionId, isOutcome, this.ApiType);
            if (!this.SuppressDebugOutput)
                Trace.WriteLine(string.Format("{0} {1} {2}", this.DataSource?.SourceName, isOutcome ? ">>" : "<<", BitConverter.ToString(data)));
            this._transmitted?.Invoke(chunk);
            return chunk;
        }

        public virtual void Dispose()
        {
            this.Disconnect();
        }
    }
}
