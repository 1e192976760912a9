using Utils;
using ZWave;
using ZWaveZniffer;

namespace ZWaveZnifferUI
{
    /// <summary>
    /// Enums for data items for color
    /// </summary>
    public enum DataItemFields
    {
        Span = 0,
    };
}
