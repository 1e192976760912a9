// Stand-in for the outside ZWave library: the programmer application layer (session, programmer frame and serial transport layers joined).
using ZWave.Layers.Session;
using ZWave.Layers.Transport;
using ZWave.ProgrammerApplication.Devices;

namespace ZWave.ProgrammerApplication
{
  public class ProgrammerApplicationLayer
  {
    public ProgrammerApplicationLayer(SessionLayer sessionLayer, ProgrammerFrameLayer frameLayer, SerialPortTransportLayer transportLayer)
    {
      this.TransportLayer = transportLayer;
    }

    public SerialPortTransportLayer TransportLayer { get; private set; }

    public Programmer CreateProgrammer()
    {
      return new Programmer();
    }
  }
}
