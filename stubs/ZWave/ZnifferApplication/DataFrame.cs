// Stand-in for the outside ZWave library: a frame received from a device link, carried as a DataItem.
using System;
using System.Linq;
using ZWave.Enums;

namespace ZWave.ZnifferApplication
{
    public enum DataFrameTypes
    {
        SingleCast = 0
    }

    public class DataFrame
    {
        public DataFrame(ushort sessionId, DataFrameTypes dataFrameType, bool isHandled, bool isOutcome, DateTime systemTimeStamp)
        {
            DataFrameType = dataFrameType;
            DataItem = new DataItem { CreatedAt = systemTimeStamp };
        }

        public DataFrameTypes DataFrameType { get; set; }
        public DataItem DataItem { get; private set; }

        public ApiTypes ApiType
        {
            get { return DataItem.ApiType; }
            set { DataItem.ApiType = value; }
        }

        /// <summary>The frame's data.</summary>
        public void SetBuffer(byte[] data, int offset, int length)
        {
            DataItem.SetData(data.Skip(offset).Take(length).ToArray());
        }

        /// <summary>Raw bytes the frame was received in, kept as the item's Store.</summary>
        public void AddData(byte[] data, int offset, int length)
        {
            var raw = data.Skip(offset).Take(length);
            DataItem.Store = ReferenceEquals(DataItem.Store, DataItem.DataBuffer) ? raw.ToArray() : DataItem.Store.Concat(raw).ToArray();
        }
    }
}
