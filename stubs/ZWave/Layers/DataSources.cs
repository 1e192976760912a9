// Stand-in for the outside ZWave library: the data sources (trace file, serial port, programmer port, TCP sockets).
// SerialPortDataSource.GetAutoProgType is a plain stand-in: it reads a port's USB device ids on Windows, here it answers None.
using Utils;

namespace ZWave.Layers
{
    public class FileDataSource : IDataSource
    {
        public FileDataSource(string path)
        {
            this.SourceName = path;
        }

        public string SourceName { get; set; }
        public string SourceId { get { return this.SourceName; } }
        public string Version { get; set; }
        /// <summary>Byte positions (first, last record) to read; null or (0, 0) reads the whole file.</summary>
        public Pair<long, long> Range { get; set; }
    }

    public class SerialPortDataSource : IDataSource
    {
        public SerialPortDataSource()
        {
            this.BaudRate = BaudRates.BaudRate115200;
        }

        public SerialPortDataSource(string name, BaudRates baudRate)
        {
            this.SourceName = name;
            this.BaudRate = baudRate;
        }

        public string SourceName { get; set; }
        public string SourceId { get { return this.SourceName; } }
        public string Version { get; set; }
        public string Description { get; set; }
        public BaudRates BaudRate { get; set; }

        /// <summary>
        /// Tells a module waiting in auto-programming mode by the USB ids of its port. Those ids
        /// come from the Windows device registry, which this stand-in has not: no port is one.
        /// </summary>
        public static AutoProgDeviceTypes GetAutoProgType(string portName)
        {
            return AutoProgDeviceTypes.None;
        }
    }

    /// <summary>The serial port of a module's programming interface.</summary>
    public class SerialPortProgrammerDataSource : SerialPortDataSource
    {
        public SerialPortProgrammerDataSource(string name)
            : base(name, BaudRates.BaudRate115200)
        {
        }
    }

    /// <summary>A TCP endpoint: SourceName is the host address, Port the TCP port.</summary>
    public class SocketDataSource : IDataSource
    {
        public SocketDataSource(string address, int port)
        {
            this.SourceName = address;
            this.Port = port;
        }

        public string SourceName { get; set; }
        public string SourceId { get { return this.SourceName; } }
        public string Version { get; set; }
        public string Description { get; set; }
        public int Port { get; private set; }
    }

    /// <summary>A network adapter listed among the ports; user-defined ones are kept between runs.</summary>
    public class MultiSocketDataSource : SocketDataSource
    {
        public MultiSocketDataSource(string address, int port)
            : base(address, port)
        {
        }

        public string Alias { get; set; }
        public bool IsUserDefined { get; set; }
    }
}
