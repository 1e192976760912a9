// Stand-in for the outside ZWave library: choosable header kinds and speeds of the column filter.
namespace ZWave.Xml.FrameHeader
{
    /// <summary>A header kind to filter on; Key is a Header.Key (DataItem.HeaderType).</summary>
    public class HeaderFilter
    {
        public HeaderFilter(byte key, string name)
        {
            Key = key;
            Name = name;
        }

        public byte Key { get; private set; }
        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>A speed to filter on; Speed is DataItem.Speed (0 9.6K, 1 40K, 2 100K, 3 LR).</summary>
    public class SpeedFilter
    {
        public SpeedFilter(byte speed, string name)
        {
            Speed = speed;
            Name = name;
        }

        public byte Speed { get; private set; }
        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
