// Stand-in for the outside ZWave library: a radio frequency (region) a sniffer can listen on.
namespace ZWave.Xml.FrameHeader
{
    public class RadioFrequency
    {
        public RadioFrequency(byte code)
        {
            Code = code;
        }

        public byte Code { get; private set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public int Channels { get; set; }

        public override string ToString()
        {
            return Text ?? Name;
        }
    }
}
