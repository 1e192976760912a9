// Stand-in for the outside ZWave library: the trace filter (kept between runs in UIStatusObject).
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Utils;
using Utils.UI;

namespace ZWave.ZnifferApplication
{
    /// <summary>
    /// Filter criteria; a null or empty criterion lets every frame pass. IsMatch tells whether a
    /// frame passes all of them; IsEnabled says whether the trace applies the filter at all (and
    /// notifies, as the filter button and menu check are bound to it).
    /// </summary>
    public class FilterObject : EntityBase
    {
        private bool _isEnabled;

        public bool IsEnabled { get { return _isEnabled; } set { _isEnabled = value; Notify("IsEnabled"); } }
        /// <summary>Frames that passed in the last refresh (counted by the caller).</summary>
        [XmlIgnore]
        public int FilteredCount { get; set; }

        /// <summary>Header keys (DataItem.HeaderType) of the "Data" column.</summary>
        public byte[] FilterData { get; set; }
        /// <summary>Speeds (DataItem.Speed).</summary>
        public byte[] FilterSpeed { get; set; }
        public ushort[] FilterSource { get; set; }
        /// <summary>Passes when any of the frame's destinations is listed.</summary>
        public ushort[] FilterDestination { get; set; }
        /// <summary>Inclusive range { min, max } of DataItem.Rssi.</summary>
        public byte[] FilterRssi { get; set; }
        /// <summary>Byte prefixes of any payload the frame carries (command class, command, ...).</summary>
        public List<ByteIndex[]> FilterPayload { get; set; }

        /// <summary>Home ids; IsDisplayHomeId: show only these, else hide these.</summary>
        public List<ByteIndex[]> FilterHomeId { get; set; }
        public bool IsDisplayHomeId { get; set; }
        /// <summary>Node ids (as source or destination); IsDisplayNodeId: show only these, else hide these.</summary>
        public ushort[] FilterNodeId { get; set; }
        public bool IsDisplayNodeId { get; set; }

        [XmlIgnore]
        public bool HasFilter
        {
            get
            {
                return Any(FilterData) || Any(FilterSpeed) || Any(FilterSource) || Any(FilterDestination) || Any(FilterRssi) ||
                    Any(FilterPayload) || Any(FilterHomeId) || Any(FilterNodeId);
            }
        }

        public bool IsMatch(DataItem item)
        {
            if (Any(FilterData) && !FilterData.Contains(item.HeaderType))
                return false;
            if (Any(FilterSpeed) && !FilterSpeed.Contains(item.Speed))
                return false;
            if (Any(FilterSource) && !FilterSource.Contains(item.Source))
                return false;
            if (Any(FilterDestination) && !item.Destinations.Any(FilterDestination.Contains))
                return false;
            if (FilterRssi != null && FilterRssi.Length == 2 && (item.Rssi < FilterRssi[0] || item.Rssi > FilterRssi[1]))
                return false;
            if (Any(FilterPayload) && !item.CarryPayload.Any(payload => FilterPayload.Any(pattern => IsPrefix(pattern, payload))))
                return false;
            if (Any(FilterHomeId) && FilterHomeId.Any(homeId => item.HomeId != null && homeId.Length == item.HomeId.Length && IsPrefix(homeId, item.HomeId)) != IsDisplayHomeId)
                return false;
            if (Any(FilterNodeId) && (FilterNodeId.Contains(item.Source) || item.Destinations.Any(FilterNodeId.Contains)) != IsDisplayNodeId)
                return false;
            return true;
        }

        private static bool IsPrefix(ByteIndex[] pattern, byte[] data)
        {
            if (pattern == null || data == null || data.Length < pattern.Length)
                return false;
            for (int i = 0; i < pattern.Length; i++)
            {
                if (pattern[i].Value != data[i])
                    return false;
            }
            return true;
        }

        private static bool Any<T>(ICollection<T> list)
        {
            return list != null && list.Count > 0;
        }
    }
}
