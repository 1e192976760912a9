// Stand-in for the outside ZWave library: a multicast group of a sending node (S2 MPAN).
using ZWave.Devices;

namespace ZWave.Security
{
  public struct NodeGroupId
  {
    public NodeTag Node { get; private set; }
    public byte GroupId { get; private set; }

    public NodeGroupId(NodeTag node, byte groupId)
    {
      Node = node;
      GroupId = groupId;
    }
  }
}
