// Stand-in for the outside ZWave library: SerialPortTransportLayer, serial port I/O with System.IO.Ports.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Utils;
using Utils.Events;
using ZWave.Enums;

namespace ZWave.Layers.Transport
{
    /// <summary>The transport layer of the application layers: it makes the port clients and reports their traffic.</summary>
    public class SerialPortTransportLayer
    {
        /// <summary>Every chunk read or written by a client of this layer.</summary>
        public event EventHandler<EventArgs<DataChunk>> DataTransmitted;

        /// <summary>Given to the clients made afterwards: no trace of their traffic.</summary>
        public bool SuppressDebugOutput { get; set; }

        public ITransportClient CreateClient(ushort sessionId, ApiTypes apiType)
        {
            return new SerialPortTransportClient(sessionId, apiType, chunk => this.DataTransmitted?.Invoke(this, new EventArgs<DataChunk>(chunk)))
            {
                SuppressDebugOutput = this.SuppressDebugOutput
            };
        }

        public static IEnumerable<string> GetDeviceNames()
        {
            return SerialPort.GetPortNames();
        }
    }

    /// <summary>A serial port opened at the data source's speed (8N1), read by its own thread.</summary>
    public class SerialPortTransportClient : TransportClientBase
    {
        private readonly object _lock = new object();
        private SerialPort _port;
        private Thread _readThread;

        public SerialPortTransportClient(ushort sessionId, ApiTypes apiType, Action<DataChunk> transmitted)
            : base(sessionId, apiType, transmitted)
        {
        }

        public override bool IsOpen
        {
            get { return this._port != null && this._port.IsOpen; }
        }

        /// <summary>Opens the port named by the data source (re-opening it when already open).</summary>
        public override CommunicationStatuses Connect(IDataSource dataSource)
        {
            this.Disconnect();
            var source = dataSource as SerialPortDataSource;
            if (source == null || string.IsNullOrEmpty(source.SourceName))
                return CommunicationStatuses.Failed;
            var port = new SerialPort(source.SourceName, (int)source.BaudRate, Parity.None, 8, StopBits.One)
            {
                ReadTimeout = 100,
                WriteTimeout = 1000
            };
            try
            {
                port.Open();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is InvalidOperationException)
            {
                port.Dispose();
                return CommunicationStatuses.PortIsNotAvailable;
            }
            lock (this._lock)
            {
                this._port = port;
                this.DataSource = dataSource;
                this._readThread = new Thread(() => this.ReadLoop(port)) { IsBackground = true, Name = "Serial " + source.SourceName };
                this._readThread.Start();
            }
            return CommunicationStatuses.Done;
        }

        private void ReadLoop(SerialPort port)
        {
            var buffer = new byte[4096];
            while (port.IsOpen)
            {
                int count;
                try
                {
                    count = port.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception)
                {
                    break; // port closed or gone
                }
                if (count > 0)
                    this.OnDataRead(buffer, count);
            }
        }

        public override void Disconnect()
        {
            SerialPort port;
            Thread readThread;
            lock (this._lock)
            {
                port = this._port;
                readThread = this._readThread;
                this._port = null;
                this._readThread = null;
            }
            if (port == null)
                return;
            port.Close();
            if (readThread != null && readThread != Thread.CurrentThread)
                readThread.Join(1000);
            port.Dispose();
        }

        protected override int WriteInner(byte[] data)
        {
            var port = this._port;
            if (port == null || !port.IsOpen)
                return 0;
            try
            {
                port.Write(data, 0, data.Length);
            }
            catch (Exception ex) when (ex is IOException || ex is TimeoutException || ex is InvalidOperationException)
            {
                return 0;
            }
            return data.Length;
        }
    }
}
