// Stand-in for the outside ZWave library: the Transport Service substitute manager of a session.
namespace ZWave.ZnifferApplication
{
  /// <summary>
  /// Registered with the sniffer's session client. A sniffer only listens, so it never receives a
  /// datagram of its own to substitute; the segments it captures are handed on as they were on air
  /// and reassembled by the trace.
  /// </summary>
  public class TransportServiceManager
  {
  }
}
