// Stand-in for the outside ZWave library: the sniffer application layer (session, frame and serial transport layers joined).
using System.Collections.Generic;
using ZWave.Enums;
using ZWave.Layers.Session;
using ZWave.Layers.Transport;
using ZWave.ZnifferApplication.Devices;

namespace ZWave.ZnifferApplication
{
  public class ZnifferApplicationLayer
  {
    public ZnifferApplicationLayer(SessionLayer sessionLayer, ZnifferFrameLayer frameLayer, SerialPortTransportLayer transportLayer)
    {
      this.SessionLayer = sessionLayer;
      this.FrameLayer = frameLayer;
      this.TransportLayer = transportLayer;
    }

    public SessionLayer SessionLayer { get; private set; }

    public ZnifferFrameLayer FrameLayer { get; private set; }

    public SerialPortTransportLayer TransportLayer { get; private set; }

    public Zniffer CreateZniffer()
    {
      var sessionId = this.SessionLayer.NextSessionId();
      return new Zniffer(this.TransportLayer.CreateClient(sessionId, ApiTypes.Zniffer), this.FrameLayer.CreateClient(), new ZnifferSessionClient());
    }
  }

  public class ZnifferSessionClient
  {
    public List<TransportServiceManager> SubstituteManagers { get; } = new List<TransportServiceManager>();

    public void AddSubstituteManager(TransportServiceManager manager)
    {
      this.SubstituteManagers.Add(manager);
    }
  }
}
