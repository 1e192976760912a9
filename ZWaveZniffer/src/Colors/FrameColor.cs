using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZWaveZniffer.Colors
{
    /// <summary>
    /// A colour and the frames it applies to. A criterion left out of the XML (its XSpecified
    /// flag false, or no header codes) matches every frame.
    /// </summary>
    public class FrameColor
    {
        /// <summary>
        /// A colour name or #AARRGGBB value.
        /// </summary>
        [XmlAttribute]
        public string Color { get; set; }

        [XmlAttribute]
        public byte Speed { get; set; }
        [XmlIgnore]
        public bool SpeedSpecified { get; set; }

        [XmlAttribute]
        public bool CrcOk { get; set; }
        [XmlIgnore]
        public bool CrcOkSpecified { get; set; }

        [XmlAttribute]
        public bool IsWakeUpBeam { get; set; }
        [XmlIgnore]
        public bool IsWakeUpBeamSpecified { get; set; }

        [XmlArrayItem("Code")]
        public List<byte> HeaderCodes { get; set; }
    }
}
