// Stand-in for the outside Utils library: ByteIndex, one byte of a filter pattern.
namespace Utils
{
    /// <summary>Kept with XmlSerializer inside filters, hence the parameterless constructor.</summary>
    public class ByteIndex
    {
        public ByteIndex()
        {
        }

        public ByteIndex(byte value)
        {
            Value = value;
        }

        public byte Value { get; set; }

        public override string ToString()
        {
            return Value.ToString("X2");
        }
    }
}
