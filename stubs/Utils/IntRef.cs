// Stand-in for the outside Utils library: IntRef and NetRef, reference wrappers around a frame position.
namespace Utils
{
    public class IntRef
    {
        public IntRef(int value)
        {
            Value = value;
        }

        public int Value { get; set; }

        public override string ToString()
        {
            return Value.ToString();
        }
    }

    /// <summary>A point of the network-load chart: the frame position and the load (Delta) of its window.</summary>
    public class NetRef : IntRef
    {
        public NetRef(int value)
            : base(value)
        {
        }

        public ushort Delta { get; set; }
    }
}
