/*
 * Tests trace view behaviour by running the same commands the view binds to: filtering, finding,
 * going to a line, highlighting, frame details, extra tabs, network load and GML export. Small
 * traces are written with frames in two home ids, or with chosen times through WriteTimedTrace.
 * Select maps line numbers to the grid's IntRef items through InnerZnifferFrames and runs
 * OnSelectedItemsChangedCommand, and most other commands act on that selection, so tests select a
 * frame before running them. Run waits up to 10 s for a command's OnCompleted event, and Lines
 * reads the line numbers now listed, so filter results are checked as lists of lines.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Utils;
using Xunit;
using ZWave;
using ZWave.Enums;
using ZWave.Layers;
using ZWaveZniffer.Services;
using ZWaveZnifferUI.Models;
using ZWaveZnifferUI.ViewModels;

namespace ZWaveZniffer.Tests
{
    /// <summary>
    /// Filter, find, go to, highlight, frame details, tabs, network
    /// load and GML export, run through the trace view's and the ZnifferModel's commands.
    /// </summary>
    public class TraceViewTests
    {
        private const uint HomeA = 0xC0FFEE01;
        private const uint HomeB = 0x0A0B0C0D;

        /// <summary>
        /// Runs a command as the view does; one on a background thread is awaited through its
        /// OnCompleted event (bounded).
        /// </summary>
        private static void Run(CommandBase command, object parameter = null)
        {
            using (var done = new ManualResetEventSlim())
            {
                Action completed = () => done.Set();
                command.OnCompleted += completed;
                command.Execute(parameter);
                Assert.True(done.Wait(TimeSpan.FromSeconds(10)), "command did not complete");
                command.OnCompleted -= completed;
            }
        }

        /// <summary>Selects the frames of these lines as the DataGrid passes its selection.</summary>
        private static void Select(FileZnifferService service, params int[] lines)
        {
            var trace = (TraceViewModel)service.ZnifferModel.TraceModel;
            // Lines that are not currently listed give no item.
            var items = trace.ZnifferFrames.Where(x => lines.Contains(service.InnerZnifferFrames.GetItem(x).LineNo)).ToList();
            Run(trace.OnSelectedItemsChangedCommand, items);
        }

        private static int[] Lines(FileZnifferService service)
        {
            // Reflects the filtered view, not the whole trace.
            return Harness.Frames(service).Select(x => x.LineNo).ToArray();
        }

        private static int LineOf(FileZnifferService service, IntRef item)
        {
            return service.InnerZnifferFrames.GetItem(item).LineNo;
        }

        /// <summary>A trace whose frames carry the given times (seconds from a fixed start).</summary>
        private static string WriteTimedTrace(params Tuple<double, byte[]>[] frames)
        {
            // Fixed start; only the offsets in seconds matter.
            var start = new DateTime(2024, 5, 1, 12, 0, 0);
            var path = Harness.TempFile(".zlf");
            var writer = new StorageWriter();
            writer.Open(path, new StorageHeader());
            foreach (var frame in frames)
            {
                writer.Write(new DataChunk(Harness.Record4x(frame.Item2), 1, false, ApiTypes.Zniffer, start.AddSeconds(frame.Item1)));
            }
            writer.Close();
            return path;
        }

        private static string FourFrames()
        {
            return Harness.WriteTrace(new[]
            {
                Harness.Singlecast(HomeA, 2, 3, 1, 0x20, 0x01, 0xFF),
                Harness.Singlecast(HomeA, 3, 2, 2, 0x20, 0x03, 0xFF),
                Harness.Singlecast(HomeB, 5, 6, 3, 0x25, 0x01, 0x00),
                Harness.Singlecast(HomeA, 4, 2, 4, 0x25, 0x03, 0x00),
            });
        }

        [Fact]
        public void FiltersByHomeIdNodeIdAndColumn()
        {
            var path = FourFrames();
            var service = Harness.Open(path);
            var model = (ZnifferModel)service.ZnifferModel;
            var trace = (TraceViewModel)model.TraceModel;
            Select(service, 1);

            // The filter button and menu check are bound to IsEnabled: the command must notify them.
            var enabledNotices = 0;
            ((INotifyPropertyChanged)trace.FilterObject).PropertyChanged += (s, e) => enabledNotices += e.PropertyName == "IsEnabled" ? 1 : 0;
            Run(trace.FHomeIdCommand, "true");
            Assert.True(enabledNotices > 0 && trace.FilterObject.IsEnabled);
            Assert.Equal(new[] { 1, 2, 4 }, Lines(service));
            Assert.Equal(3, trace.FilterObject.FilteredCount);
            Run(trace.FHomeIdCommand, "false");
            Assert.Equal(new[] { 3 }, Lines(service));
            // Excluded home ids add up.
            Select(service, 3);
            // Excluding HomeB as well leaves nothing listed.
            Run(trace.FHomeIdCommand, "false");
            Assert.Empty(Lines(service));
            Run(trace.FHomeIdClearCommand);
            Assert.Equal(new[] { 1, 2, 3, 4 }, Lines(service));
            Select(service, 1);

            // "01": only frames from or to the selected frame's source; "00": all but those.
            Run(trace.FNodeIdCommand, "01");
            Assert.Equal(new[] { 1, 2, 4 }, Lines(service));
            Run(trace.FNodeIdCommand, "00");
            Assert.Equal(new[] { 3 }, Lines(service));
            Run(trace.FNodeIdClearCommand);
            Assert.Equal(new[] { 1, 2, 3, 4 }, Lines(service));

            // Opens the column filter popup for the Src column.
            Run(trace.ColumnFilterCommand, "Src");
            var filter = (FilterViewModel)trace.FilterModel;
            Assert.True(filter.IsPopupOpen);
            Assert.Equal("Src", filter.Name);
            Assert.NotEmpty(filter.HeaderFilters);
            filter.Source = "3, 5";
            filter.HomeId = HomeB.ToString("X8");
            filter.Payload = "COMMAND_CLASS_SWITCH_BINARY.SWITCH_BINARY_SET";
            Run(filter.OkCommand);
            Assert.False(filter.IsPopupOpen);
            Assert.Equal(new[] { 3 }, Lines(service));
            Run(trace.ColumnFilterCommand, "Application");
            Assert.Equal("3, 5", filter.Source);
            // The payload criterion typed as a command name is shown again as its bytes.
            Assert.Equal("25 01", filter.Payload);
            Run(trace.ColumnFilterClearCommand, "Application");
            Assert.Null(trace.FilterObject.FilterPayload);

            // The filter button unchecks IsEnabled, then its command refreshes the frames.
            trace.FilterObject.IsEnabled = false;
            Run(model.ToggleFilterCommand);
            Assert.Equal(new[] { 1, 2, 3, 4 }, Lines(service));
            trace.FilterObject.IsEnabled = true;
            Run(model.ToggleFilterCommand);
            Assert.Equal(new[] { 3 }, Lines(service));
            // Clearing the last criteria leaves the view filtered: Drop still unfilters it.
            Run(trace.ColumnFilterClearCommand, "Src");
            Run(trace.ColumnFilterClearCommand, "Home");
            // With no criteria left the filter is still enabled, so Drop can run; afterwards it
            // cannot.
            Assert.True(model.DropFilterCommand.CanExecute(null));
            Run(model.DropFilterCommand);
            Assert.Equal(new[] { 1, 2, 3, 4 }, Lines(service));
            Assert.False(model.DropFilterCommand.CanExecute(null));
            service.Dispose();
            File.Delete(path);
        }

        [Fact]
        public void FindNextAndGoToLineMoveToTheFrame()
        {
            var path = FourFrames();
            var service = Harness.Open(path);
            var model = (ZnifferModel)service.ZnifferModel;
            var trace = (TraceViewModel)model.TraceModel;
            Select(service, 1);

            Run(model.FindCommand);
            Assert.True(trace.FindFilterModel.IsPopupOpen);
            ((FilterViewModel)trace.FindFilterModel).Destination = "2";
            foreach (var line in new[] { 2, 4 })
            {
                Run(((FilterViewModel)trace.FindFilterModel).OkCommand);
                // GoToItem is the frame the search moved to.
                Assert.Equal(line, LineOf(service, trace.GoToItem));
                // The view selects the frame it went to.
                Select(service, line);
            }
            Run(((FilterViewModel)trace.FindFilterModel).OkCommand);
            Assert.Equal(4, LineOf(service, trace.GoToItem));
            Assert.Contains("No more matching frames found.", Harness.Dialogs);

            var goToLine = 3;
            // goToLine is captured by the lambda, so changing it changes the next answer.
            Harness.Answer = (dialog, settings) =>
            {
                var goTo = dialog as GoToLineViewModel;
                if (goTo != null)
                    goTo.GoToValue = goToLine;
                return goTo != null;
            };
            Run(model.GoToCommand);
            Assert.Equal(3, LineOf(service, trace.GoToItem));
            goToLine = 9;
            Run(model.GoToCommand);
            // A line that does not exist is reported by its number.
            Assert.Contains("There is no element with Line Number = 9 in the trace", Harness.Dialogs);
            service.Dispose();
            File.Delete(path);
        }

        [Fact]
        public void HighlightModesFollowTheSelectedFrame()
        {
            // S2 MESSAGE_ENCAPSULATION with a SPAN extension: the security parsing opens span thread 1.
            var s2 = new byte[] { 0x9F, 0x03, 0x01, 0x01, 0x12, 0x41 }.Concat(Enumerable.Range(1, 16).Select(x => (byte)x)).Concat(new byte[] { 0xAA, 0xBB, 0xCC }).ToArray();
            var path = Harness.WriteTrace(new[] { Harness.Singlecast(HomeA, 2, 3, 1, s2) });
            var service = Harness.Open(path);
            var trace = (TraceViewModel)service.ZnifferModel.TraceModel;
            // Highlight commands need a selected frame.
            Assert.False(trace.HSrcCommand.CanExecute(null));
            Select(service, 1);

            // HSrc and HDest each replace the highlight, HSrcDest sets both ends to both nodes,
            // the command class, command and span steps add to it, and HClear empties it.
            var steps = new Tuple<CommandBase, string>[]
            {
                Tuple.Create<CommandBase, string>(trace.HSrcCommand, "Src:2; "),
                Tuple.Create<CommandBase, string>(trace.HDestCommand, "Dst:3; "),
                Tuple.Create<CommandBase, string>(trace.HSrcDestCommand, "Src:2,3;  Dst:2,3; "),
                Tuple.Create<CommandBase, string>(trace.HCmdClassCommand, "Src:2,3;  Dst:2,3; CmdClass:0x9F; "),
                Tuple.Create<CommandBase, string>(trace.HCmdCommand, "Src:2,3;  Dst:2,3; CmdClass:0x9F; Cmd:0x03; "),
                Tuple.Create<CommandBase, string>(trace.HSpanThreadCommand, "Src:2,3;  Dst:2,3; CmdClass:0x9F; Cmd:0x03; Span:1; "),
                Tuple.Create<CommandBase, string>(trace.HClearCommand, ""),
            };
            foreach (var step in steps)
            {
                Assert.True(step.Item1.CanExecute(null));
                Run(step.Item1);
                Assert.Equal(step.Item2, trace.HighlightModel.ToString());
            }
            // The home id stays after the highlight is cleared.
            Assert.Equal(new byte[] { 0xC0, 0xFF, 0xEE, 0x01 }, trace.HighlightModel.HomeId);
            service.Dispose();
            File.Delete(path);
        }

        [Fact]
        public void SelectionShowsInfoDetailsAndTheReassembledDatagram()
        {
            // A 6-byte datagram (BASIC_SET ...) in a first segment (0x55 0xC0) and a subsequent
            // one (0x55 0xE0, offset 3), each with its 2-byte check sequence.
            var datagram = new byte[] { 0x20, 0x01, 0xFF, 0x01, 0x02, 0x03 };
            // Frames at 0, 40 ms and 90 ms.
            var path = WriteTimedTrace(
                Tuple.Create(0.0, Harness.Singlecast(HomeA, 2, 3, 1, 0x25, 0x01, 0xFF)),
                Tuple.Create(0.04, Harness.Singlecast(HomeA, 2, 3, 2, new byte[] { 0x55, 0xC0, 0x06, 0x10 }.Concat(datagram.Take(3)).Concat(new byte[] { 0x12, 0x34 }).ToArray())),
                Tuple.Create(0.09, Harness.Singlecast(HomeA, 2, 3, 3, new byte[] { 0x55, 0xE0, 0x06, 0x10, 0x03 }.Concat(datagram.Skip(3)).Concat(new byte[] { 0x56, 0x78 }).ToArray())));
            var service = Harness.Open(path);
            var model = (ZnifferModel)service.ZnifferModel;
            var trace = (TraceViewModel)model.TraceModel;

            Select(service, 1, 2, 3);
            // The info gives the line range, the count and the 90 ms from the first to the last
            // frame; a multi-selection leaves SelectedItem null.
            Assert.Equal("Ln 1-3 (3), 90 ms", model.ApplicationSO.SelectedInfo);
            Assert.Null(trace.SelectedItem);

            Select(service, 3);
            Assert.Equal("Ln 3", model.ApplicationSO.SelectedInfo);
            var frame = Harness.Frames(service)[2];
            // TextHex is the whole selected frame in hex.
            Assert.Equal(Tools.GetHex(frame.DataBuffer), model.ApplicationSO.TextHex);
            // The highlight takes the selected frame's sequence number, 3.
            Assert.Equal(3, trace.HighlightModel.SequenceNumber);
            var info = model.FrameInfoModel;
            Assert.Equal(3, info.DataItem.LineNo);
            Assert.NotNull(info.DataItem.HeaderObject);
            Assert.Contains(info.DataItem.HeaderObject.ParamValues, x => x.Value != null && x.Value.SequenceEqual(new byte[] { 0xC0, 0xFF, 0xEE, 0x01 }));
            // LastPayload is the 6-byte datagram rebuilt from both segments.
            Assert.Equal(datagram, info.DataItem.LastPayload);
            // The original command class is the subsequent segment, while the decoded one is
            // BASIC_SET from the rebuilt datagram.
            Assert.Equal("COMMAND_CLASS_TRANSPORT_SERVICE.COMMAND_SUBSEQUENT_SEGMENT", info.CommandClassOriObjects.Single().ToString());
            Assert.Equal("COMMAND_CLASS_BASIC.BASIC_SET", info.CommandClassObjects.First().ToString());

            // The first segment alone carries no datagram.
            Select(service, 2);
            // Nothing is rebuilt here, so there are no original objects.
            Assert.Null(model.FrameInfoModel.CommandClassOriObjects);
            Assert.Equal("COMMAND_CLASS_TRANSPORT_SERVICE.COMMAND_FIRST_SEGMENT", model.FrameInfoModel.CommandClassObjects.First().ToString());
            service.Dispose();
            File.Delete(path);
        }

        [Fact]
        public void TabReceivesNewFramesAndNetworkLoadCountsThem()
        {
            // 40 frames in the first 20 s, one at 35 s, one at 100 s (more than two windows on) and
            // one at 101 s, in the window the frame at 100 s opened.
            var frames = Enumerable.Range(0, 40).Select(i => Tuple.Create(i * 0.5, Harness.Singlecast(HomeA, 2, 3, (byte)i, 0x20, 0x02))).ToList();
            frames.Add(Tuple.Create(35.0, Harness.Singlecast(HomeA, 3, 2, 1, 0x20, 0x03, 0x00)));
            frames.Add(Tuple.Create(100.0, Harness.Singlecast(HomeA, 3, 2, 2, 0x20, 0x03, 0x00)));
            frames.Add(Tuple.Create(101.0, Harness.Singlecast(HomeA, 3, 2, 3, 0x20, 0x03, 0x00)));
            var path = WriteTimedTrace(frames.ToArray());
            var service = Harness.Join(new FileZnifferService(), new FileDataSource(path));
            var model = (ZnifferModel)service.ZnifferModel;

            // The tab is added before Start, so it is named "Trace 2" and begins empty.
            Run(model.TabAddCommand);
            var tab = (TraceViewModel)model.TraceViewModels.Single();
            Assert.Equal("Trace 2", tab.Name);
            Assert.Empty(tab.ZnifferFrames);

            service.Start(CancellationToken.None);
            Harness.Settle(service);
            // 40 + 3 = 43 frames are listed.
            Assert.Equal(43, model.TraceModel.ZnifferFrames.Count);
            // The tab receives the same frames as the main view.
            Assert.Equal(model.TraceModel.ZnifferFrames.Select(x => x.Value), tab.ZnifferFrames.Select(x => x.Value));

            // A point closes each 30 s window: (frames - 1) / 30 + 1, and a zero point marks the gap.
            var load = (NetworkLoadModel)model.NetworkLoadModel;
            // The 35 s frame closes the first window at 40 frames, so Delta is (40-1)/30+1 = 2;
            // the 100 s frame closes the next at 41 in total, Delta 1, and the gap adds 41:0.
            Assert.Equal(new[] { "40:2", "41:1", "41:0" }, load.NetworkLoadFrames.Select(x => x.Value + ":" + x.Delta));

            // The tab runs its own trace-view commands: a row selected in it is highlighted there alone.
            Run(tab.OnSelectedItemsChangedCommand, new[] { tab.ZnifferFrames[40] });
            // Row 40 is the 35 s frame, sent by node 3.
            Assert.Equal("Ln " + service.InnerZnifferFrames.GetItem(tab.ZnifferFrames[40]).LineNo, model.ApplicationSO.SelectedInfo);
            Run(tab.HSrcCommand);
            Assert.True(tab.HighlightModel.HasSourceId && tab.HighlightModel.SourceId == 3);
            // The main view's highlight is left untouched.
            Assert.False(model.TraceModel.HighlightModel.HasSourceId);

            // AutoSize run on the main view also sets the tab.
            Run(((TraceViewModel)model.TraceModel).AutoSizeCommand);
            Assert.True(model.TraceModel.IsAutoSizeColumns && tab.IsAutoSizeColumns);

            // Closes the only tab, after which TabCloseCommand cannot run.
            Run(model.TabCloseCommand);
            Assert.Empty(model.TraceViewModels);
            Assert.False(model.TabCloseCommand.CanExecute(null));
            service.Dispose();
            File.Delete(path);
        }

        [Fact]
        public void ExportGmlWritesHomesNodesAndEdges()
        {
            var path = Harness.WriteTrace(new[]
            {
                Harness.Singlecast(HomeA, 2, 3, 1, 0x20, 0x01, 0xFF),
                Harness.Singlecast(HomeA, 3, 2, 2, 0x20, 0x03, 0xFF),
                Harness.Singlecast(HomeA, 2, 3, 3, 0x20, 0x02),
                Harness.Singlecast(HomeB, 5, 6, 4, 0x25, 0x01, 0x00),
            });
            var gml = Harness.TempFile(".gml");
            var service = Harness.Open(path);
            var model = (ZnifferModel)service.ZnifferModel;
            // The save dialog writes the chosen path back to the dialog model on OK.
            Harness.Answer = (dialog, settings) =>
            {
                ((ZWaveZniffer.SaveFileDialogViewModel)dialog).FileName = gml;
                return true;
            };
            Run(model.ExportGmlCommand);

            // The export sets the save dialog filter for .gml files.
            Assert.Equal("Graph files (*.gml)|*.gml|All Files|*.*", model.SaveFileDialog.Filter);
            Func<int, string, string, string> node = (id, label, home) =>
                $"    node\n    [\n        id {id}\n        label \"{label}\"\n        zw_nodeid \"{label}\"\n        zw_homeid \"{home}\"\n    ]\n";
            Func<int, int, int, string, string> edge = (source, target, count, label) =>
                $"    edge\n    [\n        source {source}\n        target {target}\n        value {count}\n        label \"{label}\"\n    ]\n";
            var expected = "graph\n[\n    directed 1\n"
                + node(1002, "002", "C0FFEE01") + node(1003, "003", "C0FFEE01")
                + edge(1002, 1003, 2, "L:1 C:2") + edge(1003, 1002, 1, "L:2 C:1")
                + node(2005, "005", "A0B0C0D") + node(2006, "006", "A0B0C0D")
                + edge(2005, 2006, 1, "L:4 C:1") + "]\n";
            // Line endings are normalized before comparing.
            Assert.Equal(expected, File.ReadAllText(gml).Replace("\r\n", "\n"));
            service.Dispose();
            File.Delete(path);
            File.Delete(gml);
        }
    }
}
