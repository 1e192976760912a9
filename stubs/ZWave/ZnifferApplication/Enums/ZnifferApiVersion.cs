// Stand-in for the outside ZWave library: API generations of a sniffer module.
namespace ZWave.ZnifferApplication.Enums
{
    public enum ZnifferApiVersion
    {
        Undefined = 0,
        Zniffer = 1,
        Zniffer52 = 2
    }
}
