/*
 * Tests for the application's container, sniffer service, firmware programmer and saved settings,
 * each driven directly with no window. Each container is built from a UIStatusObject and a dialog
 * callback, so a test can record or answer dialogs. Tests that change shared state undo it in a
 * finally block: the definition reload points the container back at its definitions, and the
 * flashing test restores XDG_CONFIG_HOME and deletes its temporary folder. The settings test
 * round-trips a fully changed UIStatusObject through an XmlSerializer for the same type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Utils;
using Utils.UI;
using Utils.UI.Logging;
using Xunit;
using ZWave;
using ZWave.Enums;
using ZWave.Layers;
using ZWave.Xml.FrameHeader;
using ZWave.ZnifferApplication;
using ZWaveZniffer.Enums;
using ZWaveZniffer.Services;
using ZWaveZnifferUI;
using ZWaveZnifferUI.Models;

namespace ZWaveZniffer.Tests
{
    /// <summary>
    /// New, about, reload definitions, get frequencies; firmware update on the
    /// programmer stand-in; settings kept between runs.
    /// </summary>
    public class AppTests
    {
        /// <summary>
        /// The reload test swaps this entry for the next one, which gives ASSIGN_ID a 4-byte HomeId
        /// parameter; Changed first asserts the entry is present, so an edited definition file
        /// fails loudly instead of leaving the copy unchanged.
        /// </summary>
        private const string AssignId = "<Command Key=\"0x03\" Name=\"ASSIGN_ID\" />";
        private const string AssignIdWithParam = "<Command Key=\"0x03\" Name=\"ASSIGN_ID\"><Param Name=\"HomeId\" Size=\"4\" /></Command>";

        [Fact]
        public void NewWithNothingOpenAsksNothing_AboutShowsTheVersion()
        {
            var dialogs = new List<Tuple<object, DialogSettings>>();
            // The callback records every dialog with its settings and returns true, as if the user
            // had confirmed it.
            var container = new AppZnifferContainer(new UIStatusObject(), (dialog, settings) => { dialogs.Add(Tuple.Create(dialog, settings)); return true; });

            container.NewCommand.Execute(null);
            // With no trace open, New must not raise any dialog.
            Assert.Empty(dialogs);

            container.AboutCommand.Execute(null);
            var about = Assert.Single(dialogs);
            Assert.False(((MessageBoxViewModel)about.Item1).HasCancel);
            Assert.True(about.Item2.IsModal);
            // The exact text is compared: the product name, a newline, then the executing
            // assembly's version, so any change to the About wording breaks this line.
            Assert.Equal("Z-Wave Zniffer" + Environment.NewLine + "Version " + typeof(AboutCommand).Assembly.GetName().Version, about.Item2.Description);
            Assert.False(container.DataSourceModel.IsBusy);
        }

        [Fact]
        public void XmlReload_ReadsTheChangedDefinitions_AndTheDataSourceServiceFollows()
        {
            var container = new AppZnifferContainer(new UIStatusObject(), Harness.ShowDialog);
            var dataSourceService = (DataSourceService)container.DataSourceService;
            Assert.False(container.IsSystemVersion);
            Assert.False(dataSourceService.IsSystemVersion);

            var zwaveXml = Changed(container.ZWaveDefinitionXmlFilePath, AssignId, AssignIdWithParam);
            // A new frequency with code 0x0B, named XX, is inserted before the EU entry so the
            // reload has a visible change to find.
            var frameXml = Changed(container.FrameDefinitionXmlFilePath, "<RadioFrequency Code=\"0x00\" Name=\"EU\"", "<RadioFrequency Code=\"0x0B\" Name=\"XX\" Text=\"XX\" Channels=\"2\" /><RadioFrequency Code=\"0x00\" Name=\"EU\"");
            try
            {
                // The old reference is kept to prove that the reload builds a new FrameDefinition
                // rather than editing the old one.
                var oldFrameDefinition = container.FrameDefinition;
                container.ZWaveDefinitionXmlFilePath = zwaveXml;
                container.FrameDefinitionXmlFilePath = frameXml;
                container.XmlReloadCommand.Execute(null);

                Assert.NotSame(oldFrameDefinition, container.FrameDefinition);
                Assert.Contains(container.FrameDefinition.RadioFrequency, x => x.Name == "XX");
                // The service must hold the very same instance as the container, not a copy of its
                // own.
                Assert.Same(container.FrameDefinition, dataSourceService.FrameDefinition);
                // The static HeaderStore is refilled from the new definition, one header for each
                // defined header.
                Assert.Equal(container.FrameDefinition.Header.Count, HeaderStore.Headers.Count);
                Assert.True(container.IsSystemVersion);
                Assert.True(dataSourceService.IsSystemVersion);
            }
            finally
            {
                File.Delete(zwaveXml);
                File.Delete(frameXml);
                // The temporary copies are deleted and the frame definition is initialized again,
                // so later tests do not run against the changed definitions.
                container.InitializeFrameDefinition();
            }
        }

        [Fact]
        public void GetFrequencies_WithoutModuleListsNone()
        {
            // No module answers on this port: no frequency is offered, neither the definition's,
            // nor those listed before, nor an earlier probe's answer.
            var service = Harness.Join(new SerialZnifferService(), new SerialPortDataSource("znf_no_such_port", BaudRates.BaudRate115200));
            var model = (ZnifferModel)service.ZnifferModel;
            // The list and the dictionary are filled in advance, so the empty result below proves
            // they were cleared, not just never filled.
            model.Frequencies = new ObservableCollection<RadioFrequency>(service.FrameDefinition.RadioFrequency);
            Harness.Container.DataSourceModel.FrequencyDictionary[0x00] = new RFrequency("EU", 2);

            // The command is enabled in the model's default state.
            Assert.True(model.GetFrequenciesCommand.CanExecute(null));
            model.GetFrequenciesCommand.Execute(null);

            Assert.Empty(model.Frequencies);

            foreach (var state in new[] { AppDocumentStates.Started, AppDocumentStates.Paused })
            {
                model.State = state;
                // While a capture is started or paused, probing for frequencies is not allowed.
                Assert.False(model.GetFrequenciesCommand.CanExecute(null));
            }
        }

        /// <summary>
        /// Rows: a good image on an open port flashes; a corrupted checksum, a closed port and an
        /// empty image each stop with their own exit code and message.
        /// </summary>
        [Theory]
        [InlineData("good", true, ExitCodes.OK, "Completed successfully")]
        [InlineData("wrong crc", true, ExitCodes.ErrorCrcInvalid, "CRC value in hex file is not valid")]
        [InlineData("good", false, ExitCodes.ErrorCantDetectDevice, "Incorrect or Busy Serial Port")]
        [InlineData("none", true, ExitCodes.ErrorCrcInvalid, "No firmware image to flash")]
        public void ProgramFlash_ReportsItsExitCode_AndLeavesATraceOfTheFlashing(string image, bool isPortOpen, ExitCodes expected, string logged)
        {
            var appData = Harness.TempFile("");
            var oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // On Unix, .NET places SpecialFolder.ApplicationData under XDG_CONFIG_HOME, so the
            // trace folder below lands inside the temporary path.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
            try
            {
                // Five earlier traces: the oldest goes, so the folder keeps five.
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"BradeFen\Z-Wave Zniffer Firmaware Upgrade Logs");
                Directory.CreateDirectory(folder);
                // Names run 20000101_000000.zlf to 20000105_000000.zlf (i = 0 gives "2000010" +
                // "1"), so sorting them by name also sorts them by time.
                for (int i = 0; i < 5; i++)
                    File.WriteAllText(Path.Combine(folder, "2000010" + (i + 1) + "_000000.zlf"), "");

                var log = new StringWriter();
                var programmer = new ProgrammerViewModel { LogService = new TextLogService(log), ShowDialog = Harness.ShowDialog };
                // "none": what the program reads when the firmware resource is not shipped.
                var firmware = HexFileHelper.ReadIntelHexData(image == "none" ? "" : ":0400000001020304F2\n:00000001FF", Constants.BLANK_VALUE);
                // The image is spread into 131072 bytes, with gaps filled with BLANK_VALUE.
                programmer.Programmer.CalibrationData = HexFileHelper.GetBytes(firmware, 131072, Constants.BLANK_VALUE, true);
                if (image == "wrong crc")
                    Array.Copy(new byte[] { 0x12, 0x34, 0x56, 0x78 }, 0, programmer.Programmer.CalibrationData, 131068, 4);

                Assert.Equal(expected, programmer.ProgramFlash(new PortClient(isPortOpen)));
                Assert.Contains(logged, log.ToString());
                // "Erase Chip" is logged only on success, so no failing row may get as far as
                // erasing.
                Assert.Equal(expected == ExitCodes.OK, log.ToString().Contains("Erase Chip"));

                var traces = Directory.GetFiles(folder, "*.zlf").OrderBy(x => x).ToArray();
                // Every row, failed or not, writes one new trace, and the oldest is dropped, so
                // the count stays at five.
                Assert.Equal(5, traces.Length);
                // The name sort puts 20000101 first, so it must be the file that was removed.
                Assert.DoesNotContain(traces, x => x.EndsWith("20000101_000000.zlf"));
                // The newest trace must be a readable trace file, not just a file with the right
                // name.
                Assert.NotNull(StorageReader.OpenHeader(traces.Last()));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfigHome);
                Directory.Delete(appData, true);
            }
        }

        [Fact]
        public void Settings_EverySettingSurvivesTheSerializerAppUses()
        {
            var uiso = new UIStatusObject
            {
                IsMaximized = false, Width = 1024, Height = 768, LastUsedSocketAddress = "127.0.0.1", LastUsedSocketPort = 4905,
                LastUsedSerialPort = "COM7", LastUsedDebugSerialPort = "COM8", LastUsedFrequency = 0x09, LastUsedKeysPath = "/tmp/keys",
                ManuallyAddedIPAddresses = "127.0.0.2;127.0.0.3", IsLockAutoScroll = false, ContentScaleIndex = 5,
                CaptureSettings = new CaptureSettings { IsEnabled = true, FileName = "/tmp/capture.zlf", BlockSize = 64, BlockDuration = 10 },
                FrameInfoView = new FrameInfoSettings { IsHeaderVisible = false, IsAllVersionsVisible = false, IsVisible = true, IsVerticalVisible = true, Height = 123, Width = 456 },
                FilterObject = new FilterObject
                {
                    IsEnabled = true, FilterData = new byte[] { 1, 3 }, FilterSpeed = new byte[] { 2 }, FilterSource = new ushort[] { 2, 300 },
                    FilterDestination = new ushort[] { 4 }, FilterRssi = new byte[] { 10, 200 },
                    FilterPayload = new List<ByteIndex[]> { new[] { new ByteIndex(0x20), new ByteIndex(0x01) } },
                    FilterHomeId = new List<ByteIndex[]> { new[] { new ByteIndex(0xC0), new ByteIndex(0xFF), new ByteIndex(0xEE), new ByteIndex(0x01) } },
                    IsDisplayHomeId = true, FilterNodeId = new ushort[] { 5 }, IsDisplayNodeId = true
                }
            };
            var trace = uiso.TraceViewSettings;
            trace.IsShowGridLines = true;
            trace.IsAllApiTypes = true;
            trace.IsDisplayNetworkLoad = false;
            trace.IsColorize = false;
            foreach (var column in new[] { trace.LineColumn, trace.DateColumn, trace.TimeColumn, trace.SpeedColumn, trace.RssiColumn, trace.ChColumn, trace.DeltaColumn,
                trace.SrcColumn, trace.DstColumn, trace.HomeColumn, trace.DataColumn, trace.ApplicationColumn, trace.HexDataColumn })
            {
                // Every column's visibility is flipped and its width raised by 7.5, so no value
                // can pass merely by matching its default; for example, a Date width of 80 comes
                // back as 87.5.
                column.IsVisible = !column.IsVisible;
                column.Width += 7.5;
            }

            var text = Serialize(uiso);
            var back = (UIStatusObject)UIStatusSerializer.Deserialize(new StringReader(text));

            // The text comparison alone would not catch a property the serializer skips, since it
            // would be missing from both texts, so the values are checked one by one below.
            Assert.Equal(text, Serialize(back));
            Assert.Equal(new object[] { false, 1024, 768, "127.0.0.1", 4905, "COM7", "COM8", (byte)9, "/tmp/keys", "127.0.0.2;127.0.0.3", false, 5 },
                new object[] { back.IsMaximized, back.Width, back.Height, back.LastUsedSocketAddress, back.LastUsedSocketPort, back.LastUsedSerialPort, back.LastUsedDebugSerialPort,
                    back.LastUsedFrequency, back.LastUsedKeysPath, back.ManuallyAddedIPAddresses, back.IsLockAutoScroll, back.ContentScaleIndex });
            Assert.Equal(new object[] { true, "/tmp/capture.zlf", 64, 10 }, new object[] { back.CaptureSettings.IsEnabled, back.CaptureSettings.FileName, back.CaptureSettings.BlockSize, back.CaptureSettings.BlockDuration });
            Assert.Equal(new object[] { false, false, true, true, 123, 456 }, new object[] { back.FrameInfoView.IsHeaderVisible, back.FrameInfoView.IsAllVersionsVisible,
                back.FrameInfoView.IsVisible, back.FrameInfoView.IsVerticalVisible, back.FrameInfoView.Height, back.FrameInfoView.Width });
            Assert.Equal(new object[] { true, true, false, false, "Date", true, 87.5, "Hex Data", true, 307.5 }, new object[] { back.TraceViewSettings.IsShowGridLines,
                back.TraceViewSettings.IsAllApiTypes, back.TraceViewSettings.IsDisplayNetworkLoad, back.TraceViewSettings.IsColorize, back.TraceViewSettings.DateColumn.Caption,
                back.TraceViewSettings.DateColumn.IsVisible, back.TraceViewSettings.DateColumn.Width, back.TraceViewSettings.HexDataColumn.Caption,
                back.TraceViewSettings.HexDataColumn.IsVisible, back.TraceViewSettings.HexDataColumn.Width });
            var filter = back.FilterObject;
            Assert.True(filter.IsEnabled && filter.IsDisplayHomeId && filter.IsDisplayNodeId);
            Assert.Equal(new byte[] { 1, 3 }, filter.FilterData);
            Assert.Equal(new byte[] { 2 }, filter.FilterSpeed);
            Assert.Equal(new ushort[] { 2, 300 }, filter.FilterSource);
            Assert.Equal(new ushort[] { 4 }, filter.FilterDestination);
            Assert.Equal(new byte[] { 10, 200 }, filter.FilterRssi);
            // ByteIndex items are compared by their Value, not as objects.
            Assert.Equal(new byte[] { 0x20, 0x01 }, filter.FilterPayload.Single().Select(x => x.Value));
            Assert.Equal(new byte[] { 0xC0, 0xFF, 0xEE, 0x01 }, filter.FilterHomeId.Single().Select(x => x.Value));
            Assert.Equal(new ushort[] { 5 }, filter.FilterNodeId);
        }

        /// <summary>
        /// Out-of-range values are not clamped to the nearer bound: both −1 and 9 become 3, while 8
        /// is kept.
        /// </summary>
        [Theory]
        [InlineData(-1, 3)]
        [InlineData(8, 8)]
        [InlineData(9, 3)]
        public void ContentScaleIndex_IsKeptWithin0To8(int stored, int expected)
        {
            var uiso = new UIStatusObject { ContentScaleIndex = stored };
            // The constructor alone applies the check to the given object; a null dialog callback
            // is enough because nothing is shown.
            new AppZnifferContainer(uiso, null);
            Assert.Equal(expected, uiso.ContentScaleIndex);
        }

        // The serializer App keeps the settings with (App derives from WPF's Application, which cannot load under Mono).
        private static readonly XmlSerializer UIStatusSerializer = new XmlSerializer(typeof(UIStatusObject));

        private static string Serialize(UIStatusObject uiStatus)
        {
            var writer = new StringWriter();
            UIStatusSerializer.Serialize(writer, uiStatus);
            return writer.ToString();
        }

        /// <summary>A copy of a definition file with one piece of text replaced.</summary>
        private static string Changed(string path, string oldText, string newText)
        {
            // The original file is only read; the test works on a temporary copy, whose path the
            // caller must delete.
            var text = File.ReadAllText(path);
            Assert.Contains(oldText, text);
            var copy = Harness.TempFile(".xml");
            File.WriteAllText(copy, text.Replace(oldText, newText));
            return copy;
        }

        /// <summary>The sniffer's port as the programmer takes it over: open or not.</summary>
        private sealed class PortClient : TransportClientBase
        {
            private readonly bool _isOpen;

            public PortClient(bool isOpen) : base(1, ApiTypes.Zniffer, null)
            {
                _isOpen = isOpen;
                // The programmer finds a programmer data source on this client in place of the
                // sniffer's own.
                DataSource = new SerialPortProgrammerDataSource("znf_programming_port");
            }

            /// <summary>
            /// The open state is fixed at construction; Connect always fails, so a closed port
            /// cannot be reopened during the test.
            /// </summary>
            public override bool IsOpen { get { return _isOpen; } }
            public override CommunicationStatuses Connect(IDataSource dataSource) { return CommunicationStatuses.Failed; }
            public override void Disconnect() { }
            /// <summary>
            /// Nothing is sent anywhere: every write reports 0 bytes written.
            /// </summary>
            protected override int WriteInner(byte[] data) { return 0; }
        }
    }
}
