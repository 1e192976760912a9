/*
 * Exports the frames currently listed in the trace as a GML directed graph grouped by home ID.
 * After the user picks a file, each listed frame is looked up in the inner frame store and added
 * to a per-home set of nodes and source-to-destination edges. WriteGraph then writes all homes
 * into one graph block. Each edge carries the number of frames that used it and the line number of
 * the first such frame.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Threading;
using Utils.UI;
using ZWave.ZnifferApplication;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    public class ExportGmlCommand : CommandBaseEx
    {
        private const string FileDialogFilter = "Graph files (*.gml)|*.gml|" + "All Files|*.*";

        public ExportGmlCommand(IZnifferService znifferService)
            : base(znifferService)
        {
            SetCanExecute(param => (ZnifferModel.State != AppDocumentStates.Started));
        }

        #region Overrides
        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            ZnifferModel.SaveFileDialog.Filter = FileDialogFilter;
            if (ZnifferService.ShowDialog(ZnifferModel.SaveFileDialog, new DialogSettings()))
            {
                var homes = new Dictionary<int, ZHome>();
                foreach (var item in ZnifferModel.TraceModel.ZnifferFrames)
                {
                    // Listed frames with no matching data item are skipped.
                    var di = ZnifferService.InnerZnifferFrames.GetItem(item);
                    if (di != null)
                        ProcessDataItem(homes, di);
                }
                // The file is overwritten if it exists, and the writer is disposed even if writing
                // throws.
                using (var sw = new StreamWriter(ZnifferModel.SaveFileDialog.FileName))
                    WriteGraph(sw, homes);
            }
        }
        #endregion

        /// <summary>
        /// The line number of the first frame seen for an edge, and how many frames used that edge.
        /// </summary>
        private struct TwoIntegers
        {
            public int FirstLineNo { get; set; }
            public int FrameCount { get; set; }
        }

        private class ZHome
        {
            /// <summary>
            /// Packs the four home ID bytes big-endian into one int, so 01 02 03 04 gives
            /// 0x01020304. Callers check that the length is 4 first.
            /// </summary>
            public static int GetId(IList<byte> homeId)
            {
                return homeId[0] << 24 | homeId[1] << 16 | homeId[2] << 8 | homeId[3];
            }

            public static string GetLabel(int homeId)
            {
                // "X2" only pads to at least two hex digits, so 0x01020304 prints as 1020304.
                return homeId.ToString("X2");
            }

            /// <summary>
            /// Maps a node ID to its label, a zero-padded three-digit string, so node 5 becomes
            /// "005".
            /// </summary>
            public readonly Dictionary<ushort, string> Nodes = new Dictionary<ushort, string>();
            /// <summary>
            /// Each edge key holds the source in the high byte and the destination in the low byte.
            /// </summary>
            public readonly Dictionary<int, TwoIntegers> Edges = new Dictionary<int, TwoIntegers>();

            public void AddNode(ushort target)
            {
                if (!Nodes.ContainsKey(target))
                {
                    Nodes.Add(target, target.ToString("000"));
                }
            }

            /// <summary>
            /// TwoIntegers is a struct, so the entry is read, changed and written back;
            /// incrementing Edges[edge].FrameCount in place would not compile.
            /// </summary>
            public void AddEdge(ushort edge, int lineNo)
            {
                if (!Edges.ContainsKey(edge))
                {
                    Edges.Add(edge, new TwoIntegers { FirstLineNo = lineNo, FrameCount = 1 });
                }
                else
                {
                    var v = Edges[edge];
                    v.FrameCount += 1;
                    Edges[edge] = v;
                }
            }
        }

        /// <summary>
        /// Frames without a four-byte home ID are ignored.
        /// </summary>
        private static void ProcessDataItem(IDictionary<int, ZHome> homes, DataItem di)
        {
            if (di.HomeId != null && di.HomeId.Length == 4)
            {
                int homeId = ZHome.GetId(di.HomeId);
                if (!homes.ContainsKey(homeId))
                {
                    homes.Add(homeId, new ZHome());
                }
                var home = homes[homeId];

                ushort source = di.Source;
                // For routed singlecast, ack and error frames, the sender is the hop the frame
                // came from when that hop is nonzero, instead of the original source.
                if (HeaderStore.GetIsRoutedSinglecast(di.HeaderType) ||
                    HeaderStore.GetIsRoutedAck(di.HeaderType) ||
                    HeaderStore.GetIsRoutedError(di.HeaderType))
                {
                    if (di.SrcHop > 0)
                        source = di.SrcHop;
                }

                home.AddNode(source);

                if (HeaderStore.GetIsRoutedSinglecast(di.HeaderType) ||
                    HeaderStore.GetIsRoutedAck(di.HeaderType) ||
                    HeaderStore.GetIsRoutedError(di.HeaderType))
                {
                    // A routed frame with a nonzero destination hop adds exactly one edge, from
                    // the sending hop to the next hop, and its Destinations are not used.
                    if (di.DestHop > 0)
                    {
                        home.AddNode(di.DestHop);
                        // For example, source 3 and hop 7 give key 0x0307. The key keeps the two
                        // IDs apart only while both are at most 255.
                        ushort edge = (ushort)((source << 8) + di.DestHop);
                        home.AddEdge(edge, di.LineNo);
                        return;
                    }
                }

                // Any other frame adds one edge from the source to each listed destination. A
                // frame with no destinations adds only its source node.
                if (di.Destinations != null && di.Destinations.Length != 0)
                {
                    foreach (var dst in di.Destinations)
                    {
                        home.AddNode(dst);
                        ushort edge = (ushort)((source << 8) + dst);
                        home.AddEdge(edge, di.LineNo);
                    }
                }
            }
        }

        private static void WriteGraph(TextWriter sw, Dictionary<int, ZHome> homes)
        {
            // GML header; "directed 1" makes each edge point from its source to its target.
            sw.WriteLine("graph");
            sw.WriteLine("[");
            sw.WriteLine("    directed 1");
            // Each home gets its own block of 1000 IDs. Nodes of the first home are 1000 plus the
            // node ID and those of the second home are 2000 plus it, so node 5 of the second home
            // becomes 2005.
            int index = 1000;
            foreach (var homeKvp in homes)
            {
                foreach (var kvp in homeKvp.Value.Nodes)
                {
                    WriteNode(sw, index, homeKvp.Key, kvp.Key, kvp.Value);
                }
                foreach (var kvp in homeKvp.Value.Edges)
                {
                    WriteEdge(sw, index, kvp.Key, kvp.Value);
                }
                index += 1000;
            }
            sw.WriteLine("]");
        }

        private static void WriteEdge(TextWriter sw, int index, int edgeKey, TwoIntegers edgeValue)
        {
            sw.WriteLine("    edge");
            sw.WriteLine("    [");
            // Both ends are unpacked from the key with the same home offset the nodes used, so an
            // edge from 3 to 7 in the first home links IDs 1003 and 1007.
            sw.WriteLine("        source {0}", index + (byte)(edgeKey >> 8));
            sw.WriteLine("        target {0}", index + (byte)edgeKey);
            sw.WriteLine("        value {0}", edgeValue.FrameCount);
            // The label shows the first line number and the frame count, for example L:12 C:4.
            sw.WriteLine("        label \"L:{0} C:{1}\"", edgeValue.FirstLineNo, edgeValue.FrameCount);
            sw.WriteLine("    ]");
        }

        private static void WriteNode(TextWriter sw, int index, int homeKey, ushort nodeKey, string nodeValue)
        {
            sw.WriteLine("    node");
            sw.WriteLine("    [");
            sw.WriteLine("        id {0}", index + nodeKey);
            sw.WriteLine("        label \"{0}\"", nodeValue);
            sw.WriteLine("        zw_nodeid \"{0}\"", nodeValue);
            sw.WriteLine("        zw_homeid \"{0}\"", ZHome.GetLabel(homeKey));
            sw.WriteLine("    ]");
        }
    }
}
