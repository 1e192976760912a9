// Stand-in for the outside ZWave library: the debug text port device (real serial I/O through the transport client).
using System;
using Utils;
using ZWave.Layers;

namespace ZWave.TextApplication
{
  public class TextDevice : IDisposable
  {
    private readonly TextFrameLayer _frameLayer;

    public TextDevice(ITransportClient transportClient, TextFrameLayer frameLayer)
    {
      this.TransportClient = transportClient;
      _frameLayer = frameLayer;
      transportClient.ReceiveDataCallback = frameLayer.ParseData;
    }

    public ITransportClient TransportClient { get; private set; }

    public CommunicationStatuses Connect(IDataSource dataSource)
    {
      _frameLayer.ResetParser(this.TransportClient.SessionId);
      return this.TransportClient.Connect(dataSource);
    }

    public void Disconnect()
    {
      this.TransportClient.Disconnect();
    }

    public void Dispose()
    {
      this.TransportClient.Dispose();
    }
  }
}
