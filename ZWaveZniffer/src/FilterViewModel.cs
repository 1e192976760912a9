/*
 * Moves filter criteria between a FilterObject and the popup's editable form in both directions:
 * FillFrom turns the stored byte arrays and patterns into selectable lists and text, and FillTo
 * reads the edited lists and text back, dropping unreadable entries and writing null for any empty
 * criterion. Hex text is decoded by the Utils GetBytes extension, and payload names are resolved
 * against the given ZWaveDefinition. FillFrom is called before the popup opens, FillTo after it
 * closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;
using Utils.UI;
using ZWave.Xml.Application;
using ZWave.Xml.FrameHeader;
using ZWave.ZnifferApplication;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    /// <summary>
    /// Column filter popup: the criteria of a FilterObject as choosable header kinds and speeds and
    /// as text. Node lists are decimal ("1, 2, 5"), home ids hex ("C0FFEE01, ..."); a payload entry
    /// is hex bytes ("20 01") or a command class name, optionally with a command
    /// ("COMMAND_CLASS_BASIC.BASIC_SET").
    /// </summary>
    public class FilterViewModel : EntityBase, IFilterModel
    {
        /// <summary>
        /// Commas and semicolons both separate entries, so "1;2, 3" gives three entries.
        /// </summary>
        private static readonly char[] Separators = { ',', ';' };

        private IList<SelectableItem<HeaderFilter>> _headerFilters = new List<SelectableItem<HeaderFilter>>();
        private IList<SelectableItem<SpeedFilter>> _speedFilters = new List<SelectableItem<SpeedFilter>>();
        private bool _isPopupOpen;
        private string _name;
        private string _source;
        private string _destination;
        private string _rssiFrom;
        private string _rssiTo;
        private string _homeId;
        private string _payload;

        public CommandBase OkCommand { get; set; }

        public IList<SelectableItem<HeaderFilter>> HeaderFilters { get { return _headerFilters; } set { _headerFilters = value; Notify("HeaderFilters"); } }
        public IList<SelectableItem<SpeedFilter>> SpeedFilters { get { return _speedFilters; } set { _speedFilters = value; Notify("SpeedFilters"); } }
        public bool IsPopupOpen { get { return _isPopupOpen; } set { _isPopupOpen = value; Notify("IsPopupOpen"); } }

        /// <summary>
        /// Name of the column whose criterion the popup edits.
        /// </summary>
        public string Name { get { return _name; } set { _name = value; Notify("Name"); } }

        public string Source { get { return _source; } set { _source = value; Notify("Source"); } }
        public string Destination { get { return _destination; } set { _destination = value; Notify("Destination"); } }
        public string RssiFrom { get { return _rssiFrom; } set { _rssiFrom = value; Notify("RssiFrom"); } }
        public string RssiTo { get { return _rssiTo; } set { _rssiTo = value; Notify("RssiTo"); } }
        public string HomeId { get { return _homeId; } set { _homeId = value; Notify("HomeId"); } }
        public string Payload { get { return _payload; } set { _payload = value; Notify("Payload"); } }

        /// <summary>
        /// The header kinds are those of the loaded frame definition.
        /// </summary>
        public void FillFrom(FilterObject filterObject)
        {
            // One item per header, ordered by key, selected when FilterData already holds that
            // key.
            HeaderFilters = HeaderStore.Headers.Values.OrderBy(x => x.Key)
                .Select(x => new SelectableItem<HeaderFilter>(new HeaderFilter(x.Key, x.Name)) { IsSelected = Contains(filterObject.FilterData, x.Key) })
                .ToList();
            // Speed codes 0 to 3 are fixed here; each is selected when FilterSpeed holds its code.
            SpeedFilters = new[] { new SpeedFilter(0, "9.6K"), new SpeedFilter(1, "40K"), new SpeedFilter(2, "100K"), new SpeedFilter(3, "100K LR") }
                .Select(x => new SelectableItem<SpeedFilter>(x) { IsSelected = Contains(filterObject.FilterSpeed, x.Speed) })
                .ToList();
            // Joins with ", " so the text reads back through ParseNodes: {1, 2, 5} becomes "1, 2,
            // 5".
            Source = filterObject.FilterSource == null ? null : string.Join(", ", filterObject.FilterSource);
            Destination = filterObject.FilterDestination == null ? null : string.Join(", ", filterObject.FilterDestination);
            // Both RSSI boxes stay empty unless the stored range has exactly two values.
            RssiFrom = filterObject.FilterRssi != null && filterObject.FilterRssi.Length == 2 ? filterObject.FilterRssi[0].ToString() : null;
            RssiTo = filterObject.FilterRssi != null && filterObject.FilterRssi.Length == 2 ? filterObject.FilterRssi[1].ToString() : null;
            // Bytes of one home id are written without a gap, e.g. C0 FF EE 01 as "C0FFEE01";
            // payload bytes are spaced, as "20 01".
            HomeId = FormatPatterns(filterObject.FilterHomeId, "");
            Payload = FormatPatterns(filterObject.FilterPayload, " ");
        }

        /// <summary>
        /// Empty criteria are written as null. Entries that cannot be read are left out.
        /// </summary>
        public void FillTo(FilterObject filterObject, ZWaveDefinition zWaveDefinition)
        {
            // Home ids typed in are the ones to show; unchanged ones keep their show or hide.
            filterObject.IsDisplayHomeId = filterObject.IsDisplayHomeId || HomeId != FormatPatterns(filterObject.FilterHomeId, "");
            // An empty selection is written as null, the same form FillFrom reads back as nothing
            // selected.
            filterObject.FilterData = NullIfEmpty(HeaderFilters.Where(x => x.IsSelected).Select(x => x.Item.Key).ToArray());
            filterObject.FilterSpeed = NullIfEmpty(SpeedFilters.Where(x => x.IsSelected).Select(x => x.Item.Speed).ToArray());
            filterObject.FilterSource = NullIfEmpty(ParseNodes(Source));
            filterObject.FilterDestination = NullIfEmpty(ParseNodes(Destination));
            byte rssiFrom, rssiTo;
            // The range is kept only when both bounds parse as 0 to 255; "10" with an empty upper
            // bound gives null.
            filterObject.FilterRssi = byte.TryParse(RssiFrom, out rssiFrom) && byte.TryParse(RssiTo, out rssiTo) ? new[] { rssiFrom, rssiTo } : null;
            // Only entries decoding to exactly four bytes survive: "C0FFEE01" is kept, "C0FFEE" is
            // dropped.
            filterObject.FilterHomeId = NullIfEmpty(Split(HomeId).Select(ParseHex).Where(x => x != null && x.Length == 4).ToList());
            // Hex is tried first, so an entry that parses as hex is never looked up as a name;
            // only entries failing both are dropped.
            filterObject.FilterPayload = NullIfEmpty(Split(Payload).Select(x => ParseHex(x) ?? ParseNames(x, zWaveDefinition)).Where(x => x != null).ToList());
        }

        /// <summary>
        /// A null array selects nothing.
        /// </summary>
        private static bool Contains(byte[] values, byte value)
        {
            return values != null && values.Contains(value);
        }

        private static T NullIfEmpty<T>(T values) where T : class, System.Collections.ICollection
        {
            return values.Count == 0 ? null : values;
        }

        private static string FormatPatterns(List<ByteIndex[]> patterns, string separator)
        {
            // Each byte is two upper-case hex digits; null patterns give null text, so the box
            // shows empty.
            return patterns == null ? null : string.Join(", ", patterns.Select(x => string.Join(separator, x.Select(b => b.Value.ToString("X2")))));
        }

        private static IEnumerable<string> Split(string text)
        {
            // Null text yields no entries; entries are trimmed and blanks dropped, so "1,,2 "
            // gives "1" and "2".
            return (text ?? string.Empty).Split(Separators).Select(x => x.Trim()).Where(x => x.Length > 0);
        }

        private static ushort[] ParseNodes(string text)
        {
            var nodes = new List<ushort>();
            foreach (var x in Split(text))
            {
                ushort node;
                // Entries that are not whole numbers in 0 to 65535 are skipped without notice.
                if (ushort.TryParse(x, out node))
                    nodes.Add(node);
            }
            return nodes.ToArray();
        }

        private static ByteIndex[] ParseHex(string text)
        {
            try
            {
                // Only a FormatException from decoding is turned into null, letting the caller try
                // names or drop the entry.
                return text.GetBytes().Select(x => new ByteIndex(x)).ToArray();
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static ByteIndex[] ParseNames(string text, ZWaveDefinition zWaveDefinition)
        {
            var names = text.Split('.');
            // The first dotted part is matched case-insensitively; with no definition loaded the
            // lookup is null and no name resolves.
            var commandClass = zWaveDefinition?.CommandClasses.FirstOrDefault(x => string.Equals(x.Name, names[0], StringComparison.OrdinalIgnoreCase));
            if (commandClass == null || names.Length > 2)
                return null;
            // A class name alone gives a one-byte pattern of the class key.
            if (names.Length == 1)
                return new[] { new ByteIndex(commandClass.KeyId) };
            // The command is searched only inside the matched class, giving a two-byte pattern of
            // class key then command key.
            var command = commandClass.Command.FirstOrDefault(x => string.Equals(x.Name, names[1], StringComparison.OrdinalIgnoreCase));
            return command == null ? null : new[] { new ByteIndex(commandClass.KeyId), new ByteIndex(command.KeyId) };
        }
    }
}
