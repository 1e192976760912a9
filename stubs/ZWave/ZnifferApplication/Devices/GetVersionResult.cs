// Stand-in for the outside ZWave library: the sniffer module's answer to the version request.
namespace ZWave.ZnifferApplication.Devices
{
  public class GetVersionResult
  {
    public GetVersionResult(byte snifferVersion, byte snifferRevision)
    {
      this.SnifferVersion = snifferVersion;
      this.SnifferRevision = snifferRevision;
    }

    public byte SnifferVersion { get; private set; }

    public byte SnifferRevision { get; private set; }

    /// <summary>True when the module answered; null (no answer) is false.</summary>
    public static implicit operator bool(GetVersionResult result)
    {
      return result != null;
    }
  }
}
