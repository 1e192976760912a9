// Stand-in for the outside ZWave library: the event arguments StorageReader raises before and after reading a trace.
using System;

namespace ZWave.Layers
{
    /// <summary>Raised before the first chunk of a trace: the old data source is gone, this is the new header.</summary>
    public class DataSourceResetEventArgs : EventArgs
    {
        public DataSourceResetEventArgs(StorageHeader storageHeader)
        {
            this.StorageHeader = storageHeader;
        }

        public StorageHeader StorageHeader { get; private set; }
    }

    /// <summary>Raised after the last chunk of a trace was delivered (or reading stopped).</summary>
    public class DataSourceSetEventArgs : EventArgs
    {
    }
}
