// Stand-in for the outside ZWave library: IDataFrame, a frame a frame layer built from received bytes.
using System;

namespace ZWave.Layers
{
    public interface IDataFrame
    {
        /// <summary>The whole frame as received.</summary>
        byte[] Buffer { get; }
        /// <summary>The frame's payload.</summary>
        byte[] Data { get; }
        ushort SessionId { get; }
        DateTime SystemTimeStamp { get; }
    }
}
