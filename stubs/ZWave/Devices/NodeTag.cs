// Stand-in for the outside ZWave library: the tag that names a Z-Wave node.
namespace ZWave.Devices
{
  public struct NodeTag
  {
    public NodeTag(ushort id)
    {
      this.Id = id;
    }

    public ushort Id { get; private set; }
  }
}
