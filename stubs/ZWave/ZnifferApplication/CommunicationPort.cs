// Stand-in for the outside ZWave library: a serial port offered for capture.
namespace ZWave.ZnifferApplication
{
    public class CommunicationPort
    {
        public CommunicationPort(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
