// Stand-in for the outside ZWave library: the frame header and radio frequency definitions (FrameDefinition.xml).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace ZWave.Xml.FrameHeader
{
    /// <summary>
    /// Schema: &lt;FrameDefinition&gt; with &lt;RadioFrequency Code Name Text Channels/&gt; and
    /// &lt;Header Key Name Speed Bfs&gt; elements holding &lt;Match Offset Mask Value/&gt; tests and
    /// &lt;Param Name Size|SizeRef Format&gt; fields (with &lt;Bits Name Mask/&gt; inside). Numbers
    /// may be decimal or 0x-hex.
    /// </summary>
    public class FrameDefinition
    {
        public List<Header> Header { get; } = new List<Header>();
        public List<RadioFrequency> RadioFrequency { get; } = new List<RadioFrequency>();
        /// <summary>Frequency code → frame format (Header.Bfs): 1 for three-channel regions, else 0.</summary>
        public Dictionary<byte, byte> FrequencyHeaders { get; } = new Dictionary<byte, byte>();

        public static FrameDefinition Load(string path)
        {
            var root = XDocument.Load(path).Root;
            var fd = new FrameDefinition();
            foreach (var x in root.Elements("RadioFrequency"))
            {
                var rf = new RadioFrequency((byte)Num(x, "Code"))
                {
                    Name = (string)x.Attribute("Name"),
                    Text = (string)x.Attribute("Text"),
                    Channels = (int)Num(x, "Channels", 2)
                };
                fd.RadioFrequency.Add(rf);
                fd.FrequencyHeaders[rf.Code] = (byte)(rf.Channels == 3 ? 1 : 0);
            }
            foreach (var x in root.Elements("Header"))
            {
                fd.Header.Add(FrameHeader.Header.FromXml(x));
            }
            return fd;
        }

        /// <summary>
        /// Checks the frame's checksum (speed 1: 0xFF XOR all bytes; speed 2: CRC-16 CCITT, init
        /// 0x1D0F, big-endian at the end) and, when it holds, finds the first header of that speed
        /// and frame format whose tests match. Returns false on a bad or missing checksum.
        /// </summary>
        public bool ParseHeaderWithCrc(byte[] data, byte speed, byte bfs, ref Header header)
        {
            var crcSize = speed == 2 ? 2 : 1;
            if (data == null || data.Length <= crcSize)
            {
                return false;
            }
            var length = data.Length - crcSize;
            if (crcSize == 1)
            {
                byte cs = 0xFF;
                for (int i = 0; i < length; i++)
                {
                    cs ^= data[i];
                }
                if (cs != data[length])
                {
                    return false;
                }
            }
            else if (Crc16(data, length) != (ushort)((data[length] << 8) + data[length + 1]))
            {
                return false;
            }
            header = Header.FirstOrDefault(h => h.Speed == speed && h.Bfs == bfs && h.IsMatch(data));
            return true;
        }

        public void ProcessParametersTextValue(IList<ParamValue> paramValues)
        {
            if (paramValues != null)
            {
                foreach (var pv in paramValues)
                {
                    pv.TextValue = pv.FormatText();
                    ProcessParametersTextValue(pv.Children);
                }
            }
        }

        public static ushort Crc16(byte[] data, int length)
        {
            ushort crc = 0x1D0F;
            for (int i = 0; i < length; i++)
            {
                crc ^= (ushort)(data[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return crc;
        }

        internal static long Num(XElement x, string name, long defaultValue = 0)
        {
            var s = (string)x.Attribute(name);
            if (string.IsNullOrEmpty(s))
            {
                return defaultValue;
            }
            return s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? long.Parse(s.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                : long.Parse(s, CultureInfo.InvariantCulture);
        }
    }
}
