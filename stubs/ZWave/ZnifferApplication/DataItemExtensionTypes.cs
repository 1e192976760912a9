// Stand-in for the outside ZWave library: kinds of payload a frame gains after capture.
namespace ZWave.ZnifferApplication
{
    public enum DataItemExtensionTypes : byte
    {
        TRANSPORT_SERVICE = 1
    }
}
