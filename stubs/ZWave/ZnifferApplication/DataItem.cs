// Stand-in for the outside ZWave library: one captured frame and the header fields read from it.
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;
using ZWave.Enums;
using ZWave.Xml.FrameHeader;
using ZWave.ZnifferApplication.Enums;

namespace ZWave.ZnifferApplication
{
    /// <summary>
    /// SetData takes the raw Z-Wave MAC frame (home id first, checksum last) or, for beams and
    /// wake-up records, the record's bytes. The header fields are read from the data by the Header
    /// that HeaderStore.Headers holds for HeaderType, again whenever either changes.
    /// </summary>
    public class DataItem
    {
        private byte[] _data;
        private byte[] _store;
        private byte _headerType;
        private readonly List<KeyValuePair<DataItemExtensionTypes, byte[]>> _extensions = new List<KeyValuePair<DataItemExtensionTypes, byte[]>>();

        public DataItem()
        {
            ParseHeader();
        }

        public ApiTypes ApiType { get; set; }
        public DateTime CreatedAt { get; set; }
        public ushort Systime { get; set; }
        public byte Speed { get; set; }
        public byte Channel { get; set; }
        public byte Frequency { get; set; }
        public byte Rssi { get; set; }
        public int LineNo { get; set; }
        public int Position { get; set; }
        public WakeUpBeamTypes WakeUpBeamType { get; set; }
        public ushort WakeupCounter { get; set; }
        /// <summary>The S2 SpanRecord this frame was sent under, set by the security parsing.</summary>
        public object Span { get; set; }
        public HeaderValue HeaderObject { get; set; }

        public byte[] DataBuffer
        {
            get { return _data; }
        }

        /// <summary>The raw bytes as received; the data itself unless more was added (DataFrame.AddData).</summary>
        public byte[] Store
        {
            get { return _store ?? _data; }
            set { _store = value; }
        }

        public byte HeaderType
        {
            get { return _headerType; }
            set
            {
                _headerType = value;
                ParseHeader();
            }
        }

        public void SetData(byte[] data)
        {
            _data = data;
            ParseHeader();
        }

        #region Header fields

        public byte[] HomeId { get; private set; }
        public ushort Source { get; private set; }
        public ushort[] Destinations { get; private set; }
        /// <summary>Sender and receiver of this hop of a routed frame (0 when not routed).</summary>
        public ushort SrcHop { get; private set; }
        public ushort DestHop { get; private set; }
        /// <summary>-1 when the header has no sequence number.</summary>
        public int SequenceNumber { get; private set; }
        /// <summary>The MAC payload (after the routing header of a routed frame, before the checksum).</summary>
        public byte[] Payload { get; private set; }

        public ushort Destination
        {
            get { return Destinations.Length > 0 ? Destinations[0] : (ushort)0; }
        }

        public bool IsCrcOk
        {
            get { return _headerType != HeaderStore.H_CRC_FALSE && _headerType != HeaderStore.H_OTHER_CRC_FALSE; }
        }

        public bool IsUnknownHeader
        {
            get { return _headerType == HeaderStore.H_UNKNOWN || _headerType == HeaderStore.H_OTHER_UNKNOWN; }
        }

        /// <summary>A beam fragment that counts into a run (not a wake-up start or stop record).</summary>
        public bool IsWakeupBeam
        {
            get { return WakeupCounter > 0 && WakeUpBeamType == WakeUpBeamTypes.NONE; }
        }

        #endregion

        #region Payloads

        public IList<KeyValuePair<DataItemExtensionTypes, byte[]>> Extensions
        {
            get { return _extensions; }
        }

        /// <summary>The frame's payload followed by the payloads it carries (e.g. a reassembled datagram).</summary>
        public IList<byte[]> CarryPayload
        {
            get
            {
                var list = new List<byte[]>();
                if (Payload != null && Payload.Length > 0)
                {
                    list.Add(Payload);
                }
                list.AddRange(_extensions.Select(x => x.Value));
                return list;
            }
        }

        public byte[] LastPayload
        {
            get { return CarryPayload.LastOrDefault(); }
        }

        public void AddExtension(DataItemExtensionTypes type, byte[] data)
        {
            _extensions.Add(new KeyValuePair<DataItemExtensionTypes, byte[]>(type, data));
        }

        #endregion

        /// <summary>One line: time, RSSI, home id, source -> destination, the frame's bytes in hex.</summary>
        public override string ToString()
        {
            return string.Format("{0:HH:mm:ss.fff} RSSI {1} {2} {3} -> {4} {5}", CreatedAt, Rssi, (HomeId ?? new byte[0]).GetHex(), Source, Destination, (_data ?? new byte[0]).GetHex(true));
        }

        private void ParseHeader()
        {
            HomeId = null;
            Source = 0;
            Destinations = new ushort[0];
            SrcHop = 0;
            DestHop = 0;
            SequenceNumber = -1;
            Payload = null;

            Header header;
            if (_data == null || HeaderStore.Headers == null || !HeaderStore.Headers.TryGetValue(_headerType, out header) || header == null)
            {
                return;
            }
            var values = header.Parse(_data);
            HomeId = ParamValue.Find(values, "HomeId")?.Value;
            Source = (ushort)(ParamValue.Find(values, "Source")?.Number ?? 0);
            var sequenceNumber = ParamValue.Find(values, "SequenceNumber");
            if (sequenceNumber != null)
            {
                SequenceNumber = (int)sequenceNumber.Number;
            }
            Payload = ParamValue.Find(values, "Payload")?.Value;

            var mask = ParamValue.Find(values, "Destinations");
            var destination = ParamValue.Find(values, "Destination");
            if (mask != null)
            {
                // multicast: the address offset counts blocks of 29 mask bytes
                Destinations = mask.GetNodeIds((int)(ParamValue.Find(values, "AddressOffset")?.Number ?? 0) * 29 * 8);
            }
            else if (destination != null && destination.Value.Length > 0)
            {
                Destinations = new[] { (ushort)destination.Number };
            }

            var repeaters = ParamValue.Find(values, "Repeaters");
            if (repeaters != null)
            {
                // The hop index counts the links already passed along Source, repeaters,
                // Destination; an inbound frame passes the repeaters in reverse.
                var hops = repeaters.Value.Select(x => (ushort)x);
                if (ParamValue.Find(values, "Direction")?.Number == 1)
                {
                    hops = hops.Reverse();
                }
                var path = new[] { Source }.Concat(hops).Concat(new[] { Destination }).ToArray();
                var hop = (int)(ParamValue.Find(values, "HopIndex")?.Number ?? 0);
                if (hop + 1 < path.Length)
                {
                    SrcHop = path[hop];
                    DestHop = path[hop + 1];
                }
            }
        }
    }
}
