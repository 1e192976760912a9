using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZWaveZniffer.Colors
{
    /// <summary>
    /// Frame colours read from ColorSettings.xml. The first entry that matches a frame gives its
    /// colour, so the order of the entries sets their priority.
    /// </summary>
    public class ColorSettings
    {
        [XmlArrayItem("FrameColor")]
        public List<FrameColor> FrameBackColors { get; set; } = new List<FrameColor>();

        [XmlArrayItem("FrameColor")]
        public List<FrameColor> FrameForeColors { get; set; } = new List<FrameColor>();
    }
}
