// Stand-in for the outside ZWave library: the header fields of one frame, for the frame details.
using System.Collections.Generic;
using ZWave.Xml.FrameHeader;

namespace ZWave.ZnifferApplication
{
    public class HeaderValue
    {
        public Header Header { get; private set; }
        public byte[] Data { get; private set; }
        public List<ParamValue> ParamValues { get; private set; }

        public static HeaderValue CreateHeaderValue(byte[] data, Header header)
        {
            return new HeaderValue { Header = header, Data = data, ParamValues = new List<ParamValue>() };
        }

        public void ProcessParameters()
        {
            ParamValues = Data != null && Header != null ? Header.Parse(Data) : new List<ParamValue>();
        }

        public override string ToString()
        {
            return Header?.Name;
        }
    }
}
