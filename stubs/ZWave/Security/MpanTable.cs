// Stand-in for the outside ZWave library: the S2 multicast (MPAN) states by node and group.
using System.Collections.Generic;

namespace ZWave.Security
{
  public class MpanTable
  {
    public class MpanContainer
    {
      public byte SequenceNumber { get; set; }
      public byte[] ReceiverGroupHandle { get; set; }
      public byte[] MpanState { get; set; }
    }

    private readonly Dictionary<NodeGroupId, MpanContainer> _table = new Dictionary<NodeGroupId, MpanContainer>();

    public void AddOrReplace(NodeGroupId nodeGroupId, byte sequenceNumber, byte[] receiverGroupHandle, byte[] mpanState)
    {
      lock (_table)
      {
        _table[nodeGroupId] = new MpanContainer { SequenceNumber = sequenceNumber, ReceiverGroupHandle = receiverGroupHandle, MpanState = mpanState };
      }
    }
  }
}
