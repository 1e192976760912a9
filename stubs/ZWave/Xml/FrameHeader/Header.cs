// Stand-in for the outside ZWave library: one Z-Wave MAC frame header as FrameDefinition.xml defines it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ZWave.Xml.FrameHeader
{
    /// <summary>
    /// A header kind (singlecast, ack, routed ...) at one speed class and channel format: the byte
    /// tests that recognise it and the fields it is made of, in frame order.
    /// </summary>
    public class Header
    {
        public byte Key { get; set; }
        public string Name { get; set; }
        /// <summary>1: 9.6/40 kbit/s (8-bit checksum); 2: 100 kbit/s (CRC-16).</summary>
        public byte Speed { get; set; }
        /// <summary>Frame format of the frequency: 0 two-channel, 1 three-channel.</summary>
        public byte Bfs { get; set; }
        public List<HeaderMatch> Match { get; } = new List<HeaderMatch>();
        public List<HeaderParam> Param { get; } = new List<HeaderParam>();

        internal static Header FromXml(XElement x)
        {
            var header = new Header
            {
                Key = (byte)FrameDefinition.Num(x, "Key"),
                Name = (string)x.Attribute("Name"),
                Speed = (byte)FrameDefinition.Num(x, "Speed"),
                Bfs = (byte)FrameDefinition.Num(x, "Bfs")
            };
            foreach (var m in x.Elements("Match"))
            {
                header.Match.Add(new HeaderMatch { Offset = (int)FrameDefinition.Num(m, "Offset"), Mask = (byte)FrameDefinition.Num(m, "Mask", 0xFF), Value = (byte)FrameDefinition.Num(m, "Value") });
            }
            foreach (var p in x.Elements("Param"))
            {
                header.Param.Add(HeaderParam.FromXml(p));
            }
            return header;
        }

        public bool IsMatch(byte[] data)
        {
            return Match.All(m => data.Length > m.Offset && (data[m.Offset] & m.Mask) == m.Value);
        }

        public List<ParamValue> Parse(byte[] data)
        {
            return Parse(Param, data, 0);
        }

        /// <summary>
        /// Splits data from index on into the fields (of a frame header or a command). A "*" field
        /// takes what the fixed fields after it leave; a SizeRef field takes as many bytes as an
        /// earlier field's value. Short data gives shorter or empty fields.
        /// </summary>
        public static List<ParamValue> Parse(List<HeaderParam> parameters, byte[] data, int index)
        {
            var result = new List<ParamValue>();
            for (int i = 0; i < parameters.Count && index <= data.Length; i++)
            {
                var p = parameters[i];
                var size = p.Size;
                if (p.SizeRef != null)
                {
                    size = (int)(ParamValue.Find(result, p.SizeRef)?.Number ?? 0);
                }
                else if (p.IsRest)
                {
                    size = data.Length - index - parameters.Skip(i + 1).Sum(x => x.Size);
                }
                size = Math.Max(0, Math.Min(size, data.Length - index));
                var value = new byte[size];
                Array.Copy(data, index, value, 0, size);
                index += size;
                var pv = new ParamValue(p.Name, p.Format, value);
                foreach (var b in p.Bits)
                {
                    var raw = value.Length > 0 ? value[0] & b.Mask : 0;
                    var shift = 0;
                    while (b.Mask != 0 && ((b.Mask >> shift) & 1) == 0)
                    {
                        shift++;
                    }
                    pv.Children.Add(new ParamValue(b.Name, b.Format ?? "Dec", new[] { (byte)(raw >> shift) }));
                }
                result.Add(pv);
            }
            return result;
        }
    }

    /// <summary>The frame is of this header when (data[Offset] &amp; Mask) == Value.</summary>
    public class HeaderMatch
    {
        public int Offset { get; set; }
        public byte Mask { get; set; }
        public byte Value { get; set; }
    }

    public class HeaderParam
    {
        public string Name { get; set; }
        public int Size { get; set; }
        public bool IsRest { get; set; }
        public string SizeRef { get; set; }
        public byte Mask { get; set; }
        public string Format { get; set; }
        public List<HeaderParam> Bits { get; } = new List<HeaderParam>();

        internal static HeaderParam FromXml(XElement x)
        {
            var size = (string)x.Attribute("Size");
            var param = new HeaderParam
            {
                Name = (string)x.Attribute("Name"),
                IsRest = size == "*",
                Size = size == null || size == "*" ? 0 : (int)FrameDefinition.Num(x, "Size"),
                SizeRef = (string)x.Attribute("SizeRef"),
                Mask = (byte)FrameDefinition.Num(x, "Mask"),
                Format = (string)x.Attribute("Format")
            };
            foreach (var b in x.Elements("Bits"))
            {
                param.Bits.Add(FromXml(b));
            }
            return param;
        }
    }

    /// <summary>One parsed field (or bit field, in Children) of a header or a command.</summary>
    public class ParamValue
    {
        public ParamValue(string name, string format, byte[] value)
        {
            Name = name;
            Format = format;
            Value = value;
        }

        public string Name { get; private set; }
        public string Format { get; private set; }
        public byte[] Value { get; private set; }
        public string TextValue { get; set; }
        public List<ParamValue> Children { get; } = new List<ParamValue>();

        /// <summary>Big-endian value of the bytes (up to 8).</summary>
        public long Number
        {
            get { return Value.Take(8).Aggregate(0L, (n, b) => (n << 8) + b); }
        }

        /// <summary>Node ids whose bit is set in a multicast node mask (bit 0 of byte 0 is node 1).</summary>
        public ushort[] GetNodeIds(int baseNodeId)
        {
            var ids = new List<ushort>();
            for (int i = 0; i < Value.Length * 8; i++)
            {
                if ((Value[i / 8] & (1 << (i % 8))) != 0)
                {
                    ids.Add((ushort)(baseNodeId + i + 1));
                }
            }
            return ids.ToArray();
        }

        public string FormatText()
        {
            switch (Format)
            {
                case "Dec":
                    return Number.ToString();
                case "NodeMask":
                    return string.Join(", ", GetNodeIds(0));
                case "NodeList":
                    return string.Join(", ", Value);
                case "Text":
                    return System.Text.Encoding.ASCII.GetString(Value);
                default:
                    return BitConverter.ToString(Value).Replace("-", " ");
            }
        }

        public override string ToString()
        {
            return Name + ": " + (TextValue ?? FormatText());
        }

        internal static ParamValue Find(IEnumerable<ParamValue> values, string name)
        {
            foreach (var pv in values)
            {
                if (pv.Name == name)
                {
                    return pv;
                }
                var child = Find(pv.Children, name);
                if (child != null)
                {
                    return child;
                }
            }
            return null;
        }
    }
}
