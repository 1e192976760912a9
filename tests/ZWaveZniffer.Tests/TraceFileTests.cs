/*
 * Tests opening, listing, partially opening, saving and commenting trace files through the zniffer
 * service and its models. Traces come from Harness.WriteTrace or from the local Write, which hands
 * DataChunks to a StorageWriter, so the frame times, API types, header comment and attachments are
 * all under the test's control. Harness.Open loads a trace and Harness.Frames reads back the
 * listed frames. Commands that finish on another thread are awaited through Run, which waits for
 * OnCompleted, or through WaitFor, which polls a condition; both give up after 10 s. Dialogs are
 * answered by setting Harness.Answer before the command that opens them, and Harness.Dialogs is
 * read for the messages shown.
 */
using System;
using System.Collections.Generic;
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
    /// Open a trace file, list its frames, open a part of it, save it, comment it.
    /// </summary>
    public class TraceFileTests
    {
        private const uint Home = 0xC0FFEE01;
        /// <summary>
        /// Fixed start time; only the offsets added to it matter to the assertions.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2024, 5, 1, 12, 0, 0);

        /// <summary>
        /// Sequence numbers 1 to 3; frames 0 and 2 come from node 2 and frame 1 from node 3, which
        /// is what the source filter test relies on.
        /// </summary>
        private static readonly byte[][] ThreeFrames =
        {
            Harness.Singlecast(Home, 2, 3, 1, 0x20, 0x01, 0xFF),
            Harness.Singlecast(Home, 3, 2, 2, 0x25, 0x03, 0x00),
            Harness.Singlecast(Home, 2, 4, 3, 0x20, 0x02),
        };

        [Fact]
        public void OpenListsTheFramesOfATrace()
        {
            var path = Harness.WriteTrace(new[]
            {
                Harness.Singlecast(0xC0FFEE01, 2, 3, 1, 0x20, 0x01, 0xFF),
                Harness.Singlecast(0xC0FFEE01, 3, 2, 2, 0x25, 0x03, 0x00),
            });

            var service = Harness.Open(path);

            var frames = Harness.Frames(service);
            Assert.Equal(2, frames.Count);
            // Line numbers start at 1 and follow the order of the file.
            Assert.Equal(new[] { 1, 2 }, frames.Select(x => x.LineNo));
            Assert.Equal(new ushort[] { 2, 3 }, frames.Select(x => x.Source));
            Assert.Equal(new ushort[] { 3, 2 }, frames.Select(x => x.Destination));
            // The home id's bytes are listed most significant first.
            Assert.Equal(new byte[] { 0xC0, 0xFF, 0xEE, 0x01 }, frames[0].HomeId);
            service.Dispose();
            File.Delete(path);

            // A trace gone before it opens is reported, not shown as an empty trace without a word.
            var gone = Harness.Open(path);
            Assert.Empty(gone.ZnifferModel.TraceModel.ZnifferFrames);
            // The message names the missing file.
            Assert.Contains(Harness.Dialogs, x => x.Contains(Path.GetFileName(path)));
            gone.Dispose();
        }

        [Fact]
        public void SnifferAndAdapterChunksBecomeFramesOfTheTraceAndNetworkLoadViews()
        {
            var mac3x = Harness.Singlecast(Home, 4, 2, 2, 0x20, 0x02);
            // A fixed header whose last byte is the MAC frame's length, followed by the frame.
            var record3x = new byte[] { 0x21, 0x01, 0x00, 0x10, 0x01, 0x00, 0x21, 0x03, (byte)mac3x.Length }.Concat(mac3x);
            // PTI version 2: 11-byte header, receive start, MAC frame, receive end, RSSI, channel, speed, frequency, status.
            var pti = new byte[] { 2 }.Concat(new byte[10]).Concat(new byte[] { 0xF8 }).Concat(Harness.Singlecast(Home, 5, 2, 3, 0x20, 0x03))
                .Concat(new byte[] { 0xF9, 0xC8, 0, 1, 0, 0 }).ToArray();
            // One chunk of each kind: a 4.x record at T0, a 3.x record 1 s later and a PTI chunk
            // 40 s after T0.
            var path = Write(null,
                new DataChunk(Harness.Record4x(Harness.Singlecast(Home, 2, 3, 1, 0x20, 0x01, 0xFF)), 1, false, ApiTypes.Zniffer, T0),
                new DataChunk(record3x.ToArray(), 2, false, ApiTypes.Zniffer, T0.AddSeconds(1)),
                new DataChunk(new byte[] { 0x5B, (byte)(pti.Length + 2), 0 }.Concat(pti).Concat(new byte[] { 0x5D }).ToArray(), 3, false, ApiTypes.PTI, T0.AddSeconds(40)));

            var service = Harness.Open(path);

            var frames = Harness.Frames(service);
            // All three formats become frames, numbered 1 to 3 in chunk order.
            Assert.Equal(new[] { 1, 2, 3 }, frames.Select(x => x.LineNo));
            Assert.Equal(new ushort[] { 2, 4, 5 }, frames.Select(x => x.Source));
            Assert.Equal(new[] { T0, T0.AddSeconds(1), T0.AddSeconds(40) }, frames.Select(x => x.CreatedAt));
            Assert.All(frames, x => Assert.Equal(new byte[] { 0xC0, 0xFF, 0xEE, 0x01 }, x.HomeId));
            // The frame 40 s after the first closes the first 30 s window of the network load.
            Assert.Single(((NetworkLoadModel)service.ZnifferModel.NetworkLoadModel).NetworkLoadFramesTotal);
            service.Dispose();
            File.Delete(path);
        }

        [Fact]
        public void AWakeUpBeamRunIsListedByItsFirstAndLastBeamWithTheBeamsCounted()
        {
            // 4.x beam record: SOF, type, systime, speed/channel, frequency, RSSI, beam marker, beam type, destination.
            var beam = new byte[] { 0x21, 0x01, 0x00, 0x10, 0x01, 0x00, 0xC8, 0x21, 0x02, 0x55, 0x03 };
            // First frame, a run of three beams, then the second frame, all at T0.
            var path = Write(null, new[] { Harness.Record4x(ThreeFrames[0]), beam, beam, beam, Harness.Record4x(ThreeFrames[1]) }
                .Select(x => new DataChunk(x, 1, false, ApiTypes.Zniffer, T0)).ToArray());

            var service = Harness.Open(path);

            var frames = Harness.Frames(service);
            Assert.Equal(new[] { 1, 2, 4, 5 }, frames.Select(x => x.LineNo));
            Assert.Equal(new ushort[] { 0, 1, 3, 0 }, frames.Select(x => x.WakeupCounter));
            service.Dispose();
            File.Delete(path);
        }

        [Fact]
        public void OpenAppliesTheSessionNamesOfTheTraceAndListsNoAttachmentAsAFrame()
        {
            // Two session names for key 1, a frame comment and a network keys attachment around a
            // single frame.
            var path = Harness.WriteTrace(ThreeFrames.Take(1), null,
                Attachment(AttachmentTypes.Session, 1, "First"),
                Attachment(AttachmentTypes.FrameComment, 1, "note"),
                new NetworkKeysAttachment(new List<byte[]> { new byte[16] }, new List<byte[]>()),
                Attachment(AttachmentTypes.Session, 1, "Kitchen"));

            var service = Harness.Open(path);

            // None of the four attachments is listed as a frame.
            Assert.Single(Harness.Frames(service));
            // The later session attachment for the same key wins: "Kitchen" replaces "First".
            Assert.Equal("Kitchen", service.Sessions[1]);
            service.Dispose();
            File.Delete(path);
        }

        [Fact]
        public void OpenCommandRefusesAFileThatIsNotATrace()
        {
            var path = Harness.TempFile(".zlf");
            File.WriteAllText(path, "not a trace");
            var container = Harness.Container;
            Harness.Dialogs.Clear();
            // Only the open dialog is answered yes; any other dialog gets false.
            Harness.Answer = (dialog, settings) =>
            {
                var open = dialog as OpenFileDialogViewModel;
                if (open != null)
                    open.FileName = path;
                return open != null;
            };

            container.OpenCommand.Execute(null);

            // The first entry, null, comes with the open dialog; the second is the refusal.
            Assert.Equal(new[] { null, "Not a Zniffer trace file." }, Harness.Dialogs);
            // A refused file never becomes the current file.
            Assert.Null(container.DataSourceModel.CurrentFile);
            File.Delete(path);
        }

        [Theory]
        [InlineData(".zlf", true)]
        [InlineData(".zwlf", true)]
        [InlineData(".txt", false)]
        public void SelectRangeTakesZnifferTraceFilesOnly(string extension, bool taken)
        {
            var written = Harness.WriteTrace(ThreeFrames);
            var path = Path.ChangeExtension(written, extension);
            // Only the name changes; the content stays a valid trace.
            File.Move(written, path);
            var container = Harness.Container;
            container.DataSourceModel.CurrentFile = new FileDataSource(path);

            // Only the .zlf and .zwlf names are taken.
            Assert.Equal(taken, container.DataSourceService.SelectRange());

            // Whether or not the file is taken, no Range is set on it.
            Assert.Null(container.DataSourceModel.CurrentFile.Range);
            container.DataSourceModel.CurrentFile = null;
            File.Delete(path);
        }

        [Fact]
        public void ThePartChosenInTheRangeDialogIsWhatOpens()
        {
            // 200 frames, one per second; frame i has sequence number i and last payload byte i.
            var chunks = Enumerable.Range(0, 200).Select(i => new DataChunk(
                Harness.Record4x(Harness.Singlecast(Home, 2, 3, (byte)i, 0x20, 0x01, (byte)i)), 1, false, ApiTypes.Zniffer, T0.AddSeconds(i)));
            var path = Write(null, chunks.ToArray());
            // Close does nothing, so OkCommand can run without a window.
            var dialog = new SelectPartialTraceViewModel { Close = () => { } };
            // As DataSourceService.SelectRange prepares it for a file over 100 MiB.
            dialog.FileInfo = new FileInfo(path);
            // With the whole file as PaddingPart, PrepareFrom and PrepareTo report the first and
            // last frames' times, T0 and T0 plus 199 s.
            dialog.PaddingPart = dialog.FileInfo.Length;
            dialog.PrepareFrom();
            dialog.PrepareTo();
            Assert.Equal("From: " + T0, dialog.FromTimestamp);
            Assert.Equal("To: " + T0.AddSeconds(199), dialog.ToTimestamp);
            // The sum of the three parts is the full scale that the new offset and length are
            // measured against.
            var total = dialog.OffsetPart + dialog.LengthPart + dialog.PaddingPart;

            // Moving the start keeps the end; the length then ends the part at three quarters.
            dialog.OffsetPart = total / 4;
            Assert.Equal("To: " + T0.AddSeconds(199), dialog.ToTimestamp);
            // An offset of a quarter and a length of a half end the part at three quarters,
            // roughly frames 50 to 149 with frames of equal size.
            dialog.LengthPart = total / 2;
            dialog.OkCommand.Execute(null);

            // The dialog's Range limits what the file source reads.
            var service = Harness.Join(new FileZnifferService(), new FileDataSource(path) { Range = dialog.Range });
            service.Start(CancellationToken.None);
            Harness.Settle(service);
            var frames = Harness.Frames(service);
            // The frames opened start and end at exactly the times the dialog showed.
            Assert.Equal(dialog.FromTimestamp, "From: " + frames.First().CreatedAt);
            Assert.Equal(dialog.ToTimestamp, "To: " + frames.Last().CreatedAt);
            // Frame i carries i as its last payload byte: the part lies inside the trace.
            Assert.InRange(frames.First().DataBuffer[11], 1, 100);
            Assert.InRange(frames.Last().DataBuffer[11], 101, 198);
            // The part is contiguous: the frame count equals the span of payload bytes.
            Assert.Equal(frames.Last().DataBuffer[11] - frames.First().DataBuffer[11] + 1, frames.Count);
            // Frames of a part are numbered again from 1.
            Assert.Equal(Enumerable.Range(1, frames.Count), frames.Select(x => x.LineNo));
            service.Dispose();
            File.Delete(path);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ASavedTraceOpensAgainWithItsFramesAndTheCommentSetThroughCommentCommand(bool overTheOpenedFile)
        {
            var path = Harness.WriteTrace(ThreeFrames, "first");
            var service = Harness.Open(path);
            var model = (ZnifferModel)service.ZnifferModel;
            string shown = null;
            // The comment dialog records the text it was opened with and replaces it.
            Harness.Answer = (dialog, settings) =>
            {
                var comment = (TraceCommentViewModel)dialog;
                shown = comment.Text;
                comment.Text = "kitchen";
                return true;
            };
            model.CommentCommand.Execute(null);
            // The dialog shows the comment already in the trace's header.
            Assert.Equal("first", shown);

            // The true case saves over the file that is still open.
            var saved = overTheOpenedFile ? path : Harness.TempFile(".zwlf");
            Answer(saved);
            // Set by hand so the test can see the save clear it.
            model.HasUnsavedData = true;
            Run(model.SaveCommand);

            Assert.False(model.HasUnsavedData);
            var reopened = Harness.Open(saved);
            Assert.Equal("kitchen", reopened.ZnifferModel.StorageHeader.Comment);
            // Describe compares the line number, source, destination and bytes of every frame.
            Assert.Equal(Describe(Harness.Frames(service)), Describe(Harness.Frames(reopened)));
            reopened.Dispose();
            service.Dispose();
            File.Delete(saved);
            File.Delete(path);
        }

        [Fact]
        public void SavingToAnotherExtensionWritesOneHexLinePerStoredChunk()
        {
            var path = Harness.WriteTrace(ThreeFrames.Take(2), null, Attachment(AttachmentTypes.Session, 1, "Kitchen"));
            var service = Harness.Open(path);
            var model = (ZnifferModel)service.ZnifferModel;
            model.HasUnsavedData = true;
            // A save that fails or is cancelled leaves the data unsaved.
            Answer(Path.Combine(Harness.TempFile(""), "gone.txt"));
            // The folder of this path does not exist, so this save fails.
            Run(model.SaveCommand);
            // This answer cancels the save dialog.
            Harness.Answer = (dialog, settings) => false;
            Run(model.SaveCommand);
            Assert.True(model.HasUnsavedData);
            var saved = Harness.TempFile(".txt");
            Answer(saved);

            Run(model.SaveCommand);

            var lines = File.ReadAllLines(saved);
            // Two frames plus the session attachment make three stored chunks, and each becomes
            // one line.
            Assert.Equal(3, lines.Length);
            Assert.Equal(Harness.Record4x(ThreeFrames[0]).GetHex(), lines[0]);
            Assert.Equal(Harness.Record4x(ThreeFrames[1]).GetHex(), lines[1]);
            Assert.False(model.HasUnsavedData);
            service.Dispose();
            File.Delete(saved);
            File.Delete(path);
        }

        [Theory]
        [InlineData("filtered")]
        [InlineData("filtered, named by the caller")]
        [InlineData("selected")]
        public void SavedFilteredOrSelectedFramesOpenAgainAsATraceOfJustThoseFrames(string part)
        {
            // The header comment "kitchen" must carry over into the saved part.
            var path = Harness.WriteTrace(ThreeFrames, "kitchen");
            var service = Harness.Open(path);
            var model = (ZnifferModel)service.ZnifferModel;
            var trace = (TraceViewModel)model.TraceModel;
            var saved = Harness.TempFile(".zlf");
            if (part.StartsWith("filtered"))
            {
                // What ColumnFilterOkCommand does once FilterViewModel has filled the filter in.
                trace.FilterObject.FilterSource = new ushort[] { 2 };
                // A source filter of 2 keeps frames 0 and 2.
                trace.FilterObject.IsEnabled = true;
                // RefreshZnifferFrames applies the filter to the listed frames.
                service.RefreshZnifferFrames(trace, CancellationToken.None);
                if (part == "filtered")
                {
                    Answer(saved);
                    model.SaveFilteredDialogCommand.Execute(null);
                }
                else
                {
                    // The save dialog has since been used for another file; a folder that is gone is reported.
                    model.SaveFileDialog.FileName = Harness.TempFile(".zlf");
                    // This folder does not exist; the failure is reported with the file name.
                    Run(new SaveFilteredCommand(service, Path.Combine(Harness.TempFile(""), "gone.zlf")));
                    Assert.Contains(Harness.Dialogs, x => x != null && x.Contains("gone.zlf"));
                    // Not awaited; WaitFor below watches for the file.
                    new SaveFilteredCommand(service, saved).Execute(null);
                }
            }
            else
            {
                // Selected in reverse order, yet saved in trace order, as the frames assertion
                // shows.
                Run(trace.OnSelectedItemsChangedCommand, new List<IntRef> { trace.ZnifferFrames[2], trace.ZnifferFrames[0] });
                Answer(saved);
                model.SaveSelectedDialogCommand.Execute(null);
            }
            // The save runs in the background, so the test polls until the file exists and the
            // model is no longer busy.
            WaitFor(() => File.Exists(saved) && !model.IsBusy);

            var reopened = Harness.Open(saved);
            Assert.Equal("kitchen", reopened.ZnifferModel.StorageHeader.Comment);
            var frames = Harness.Frames(reopened);
            // The saved frames are numbered again from 1.
            Assert.Equal(new[] { 1, 2 }, frames.Select(x => x.LineNo));
            Assert.Equal(new[] { ThreeFrames[0], ThreeFrames[2] }, frames.Select(x => x.DataBuffer));
            reopened.Dispose();
            service.Dispose();
            File.Delete(saved);
            File.Delete(path);
        }

        /// <summary>Answers the save dialog with fileName, and OK to any message.</summary>
        private static void Answer(string fileName)
        {
            Harness.Answer = (dialog, settings) =>
            {
                // Any other dialog, such as a message, is simply confirmed.
                var save = dialog as SaveFileDialogViewModel;
                if (save != null)
                    save.FileName = fileName;
                return true;
            };
        }

        private static void Run(CommandBase command, object parameter = null)
        {
            using (var done = new ManualResetEventSlim())
            {
                Action completed = () => done.Set();
                command.OnCompleted += completed;
                command.Execute(parameter);
                Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
                command.OnCompleted -= completed;
            }
        }

        private static void WaitFor(Func<bool> condition)
        {
            var deadline = DateTime.Now.AddSeconds(10);
            // Polls every 50 ms until the condition holds or 10 s pass.
            while (!condition() && DateTime.Now < deadline)
                Thread.Sleep(50);
            // Checked once more so a timeout fails the test.
            Assert.True(condition());
        }

        private static string[] Describe(IEnumerable<ZWave.ZnifferApplication.DataItem> frames)
        {
            return frames.Select(x => x.LineNo + " " + x.Source + ">" + x.Destination + " " + x.DataBuffer.GetHex()).ToArray();
        }

        /// <summary>Writes a trace of the chunks as a capture stores them.</summary>
        /// <summary>A session name or frame comment as a trace stores it (the program only reads these).</summary>
        private static StorageAttachment Attachment(AttachmentTypes type, int key, string text)
        {
            // Type byte, an int key and a length-prefixed string, the layout BinaryWriter gives
            // these writes.
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write((byte)type);
            writer.Write(key);
            writer.Write(text);
            return StorageAttachment.CreateAttachment(stream.ToArray());
        }

        private static string Write(string comment, params DataChunk[] chunks)
        {
            // The using block closes the writer, so the file is complete before its path is
            // returned.
            var path = Harness.TempFile(".zlf");
            using (var writer = new StorageWriter())
            {
                writer.Open(path, new StorageHeader { Comment = comment });
                foreach (var chunk in chunks)
                    writer.Write(chunk);
            }
            return path;
        }
    }
}
