// Stand-in for the outside ZWave library: RFrequency, a radio frequency a sniffer module offers.
namespace ZWave
{
    public class RFrequency
    {
        public RFrequency(string name, int channels)
        {
            this.Name = name;
            this.Channels = channels;
        }

        public string Name { get; private set; }
        public int Channels { get; private set; }
    }
}
