// Stand-in for the outside ZWave library: the text application layer of the debug port (session, text frame and serial transport layers joined).
using ZWave.Enums;
using ZWave.Layers.Session;
using ZWave.Layers.Transport;

namespace ZWave.TextApplication
{
  public class TextApplicationLayer
  {
    public TextApplicationLayer(SessionLayer sessionLayer, TextFrameLayer frameLayer, SerialPortTransportLayer transportLayer)
    {
      this.SessionLayer = sessionLayer;
      this.FrameLayer = frameLayer;
      this.TransportLayer = transportLayer;
    }

    public SessionLayer SessionLayer { get; private set; }

    public TextFrameLayer FrameLayer { get; private set; }

    public SerialPortTransportLayer TransportLayer { get; private set; }

    public TextDevice CreateTextDevice()
    {
      var sessionId = this.SessionLayer.NextSessionId();
      return new TextDevice(this.TransportLayer.CreateClient(sessionId, ApiTypes.Serial), this.FrameLayer);
    }
  }
}
