// Stand-in for the outside Utils library: the Windows WMI serial port list, here System.IO.Ports.SerialPort.GetPortNames().
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace Utils
{
    public static class ComputerSystemHardwareHelper
    {
        public static List<Win32PnPEntityClass> GetWin32PnPEntityClassSerialPortDevices()
        {
            return SerialPort.GetPortNames()
                .Distinct()
                .Select(name => new Win32PnPEntityClass(name, "Serial Port (" + name + ")"))
                .ToList();
        }
    }

    /// <summary>A serial port device: its port name (e.g. COM3) and description.</summary>
    public class Win32PnPEntityClass
    {
        public Win32PnPEntityClass(string serialPortName, string description)
        {
            SerialPortName = serialPortName;
            Description = description;
        }

        public string SerialPortName { get; private set; }
        public string Description { get; private set; }
    }
}
