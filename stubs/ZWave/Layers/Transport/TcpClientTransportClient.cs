// Stand-in for the outside ZWave library: TcpClientTransportClient, a TCP client handing each chunk it receives to its callback.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Utils;
using ZWave.Enums;

namespace ZWave.Layers.Transport
{
    public class TcpClientTransportClient : IDisposable
    {
        private readonly object _lock = new object();
        private readonly Action<DataChunk> _onDataReceived;
        private TcpClient _client;
        private Thread _readThread;

        public TcpClientTransportClient(Action<DataChunk> onDataReceived)
        {
            this._onDataReceived = onDataReceived;
        }

        /// <summary>
        /// Connects to the SocketDataSource's address and port (dropping an earlier connection);
        /// a reading thread then hands each block it receives to the callback as one DataChunk.
        /// </summary>
        public CommunicationStatuses Connect(IDataSource dataSource)
        {
            this.Disconnect();
            var source = dataSource as SocketDataSource;
            if (source == null)
                return CommunicationStatuses.Failed;
            var client = new TcpClient();
            try
            {
                client.Connect(source.SourceName, source.Port);
            }
            catch (Exception ex) when (ex is SocketException || ex is ArgumentException)
            {
                client.Close();
                return CommunicationStatuses.PortIsNotAvailable;
            }
            lock (this._lock)
            {
                this._client = client;
                var stream = client.GetStream();
                this._readThread = new Thread(() => this.ReadLoop(stream)) { IsBackground = true, Name = "Tcp " + source.SourceName };
                this._readThread.Start();
            }
            return CommunicationStatuses.Done;
        }

        private void ReadLoop(NetworkStream stream)
        {
            var buffer = new byte[8192];
            while (true)
            {
                int count;
                try
                {
                    count = stream.Read(buffer, 0, buffer.Length);
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is SocketException)
                {
                    break;
                }
                if (count <= 0)
                    break; // closed by the other side
                var data = new byte[count];
                Array.Copy(buffer, data, count);
                this._onDataReceived?.Invoke(new DataChunk(data, 0, false, ApiTypes.Data));
            }
        }

        public void Disconnect()
        {
            TcpClient client;
            Thread readThread;
            lock (this._lock)
            {
                client = this._client;
                readThread = this._readThread;
                this._client = null;
                this._readThread = null;
            }
            if (client == null)
                return;
            client.Close();
            if (readThread != null && readThread != Thread.CurrentThread)
                readThread.Join(1000);
        }

        public void Dispose()
        {
            this.Disconnect();
        }
    }
}
