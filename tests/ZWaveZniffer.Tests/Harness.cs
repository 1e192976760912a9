using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Utils;
using Utils.UI;
using Xunit;
using ZWave;
using ZWave.Enums;
using ZWave.Layers;
using ZWaveZniffer.Services;
using ZWaveZnifferUI;
using ZWaveZnifferUI.Models;
using ZWaveZnifferUI.ViewModels;

// The definitions (HeaderStore.Headers) and the dialog answers are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZWaveZniffer.Tests
{
    /// <summary>
    /// Joins a service, its ZnifferModel and TraceViewModel as AppZnifferContainer.Create does,
    /// with Invoke and BeginInvoke run inline, and builds the bytes of traces.
    /// </summary>
    internal static class Harness
    {
        private static AppZnifferContainer _container;

        /// <summary>Descriptions of the dialogs shown so far.</summary>
        public static readonly List<string> Dialogs = new List<string>();

        /// <summary>Answers each dialog; a test sets it to fill a dialog model in.</summary>
        public static Func<object, DialogSettings, bool> Answer = (dialog, settings) => false;

        /// <summary>The container's constructor loads the definitions as the program does.</summary>
        public static AppZnifferContainer Container
        {
            get { return _container ?? (_container = new AppZnifferContainer(new UIStatusObject(), ShowDialog)); }
        }

        public static bool ShowDialog(object dialog, DialogSettings settings)
        {
            Dialogs.Add(settings?.Description);
            return Answer(dialog, settings);
        }

        public static T Join<T>(T service, IDataSource dataSource) where T : ZnifferService
        {
            var container = Container;
            Dialogs.Clear();
            Answer = (dialog, settings) => false;
            service.ColorSettings = container.ColorSettings;
            service.FrameDefinition = container.FrameDefinition;
            service.ZWaveDefinition = container.ZWaveDefinition;
            service.Invoke = action => action();
            service.BeginInvoke = action => action();
            service.ShowDialog = ShowDialog;

            var model = new ZnifferModel();
            model.TraceModel = new TraceViewModel(service.InnerZnifferFrames, service.Sessions, service.ColorSettings, service.FrameDefinition, service.ZWaveDefinition, service.SecurityManager);
            model.TraceModel.Settings = container.UISO.TraceViewSettings;
            model.KeysPath = container.UISO.LastUsedKeysPath;
            model.FrameInfoSettings.FillFrom(container.UISO.FrameInfoView);
            model.DataSource = dataSource;
            model.InitializeCommands(service);
            model.GetFrequenciesCommand.DataSourceService = (DataSourceService)container.DataSourceService;
            service.ZnifferModel = model;
            return service;
        }

        /// <summary>Opens a trace file as StartCommand does and waits for its frames.</summary>
        public static FileZnifferService Open(string path)
        {
            var service = Join(new FileZnifferService(), new FileDataSource(path));
            service.Start(CancellationToken.None);
            Settle(service);
            return service;
        }

        /// <summary>Waits until the frames queue has handed every stored frame to the trace view.</summary>
        public static void Settle(ZnifferService service)
        {
            var deadline = DateTime.Now.AddSeconds(10);
            int last = -1;
            while (DateTime.Now < deadline)
            {
                Thread.Sleep(200);
                var count = service.ZnifferModel.TraceModel.ZnifferFrames.Count;
                if (count == last)
                    break;
                last = count;
            }
        }

        public static List<ZWave.ZnifferApplication.DataItem> Frames(ZnifferService service)
        {
            return service.ZnifferModel.TraceModel.ZnifferFrames.Select(x => service.InnerZnifferFrames.GetItem(x)).ToList();
        }

        public static string TempFile(string ext)
        {
            return Path.Combine(Path.GetTempPath(), "znf_test_" + Guid.NewGuid().ToString("N") + ext);
        }

        /// <summary>A singlecast MAC frame at 9.6/40 kbit/s with its 8-bit checksum.</summary>
        public static byte[] Singlecast(uint homeId, byte source, byte destination, byte sequence, params byte[] payload)
        {
            var frame = new List<byte> { (byte)(homeId >> 24), (byte)(homeId >> 16), (byte)(homeId >> 8), (byte)homeId, source, 0x41, sequence, 0, destination };
            frame.AddRange(payload);
            frame[7] = (byte)(frame.Count + 1);
            frame.Add(frame.Aggregate((byte)0xFF, (cs, b) => (byte)(cs ^ b)));
            return frame.ToArray();
        }

        /// <summary>A 4.x sniffer record (SOF, type, systime, speed/channel, frequency, RSSI, data marker, length) of a MAC frame.</summary>
        public static byte[] Record4x(byte[] frame)
        {
            return new byte[] { 0x21, 0x01, 0x00, 0x10, 0x01, 0x00, 0xC8, 0x21, 0x03, (byte)frame.Length }.Concat(frame).ToArray();
        }

        /// <summary>Writes a trace through StorageWriter: one sniffer chunk per frame, and the attachments.</summary>
        public static string WriteTrace(IEnumerable<byte[]> frames, string comment = null, params StorageAttachment[] attachments)
        {
            var path = TempFile(".zlf");
            var writer = new StorageWriter();
            writer.Open(path, new StorageHeader { Comment = comment });
            foreach (var frame in frames)
            {
                writer.Write(new DataChunk(Record4x(frame), 1, false, ApiTypes.Zniffer));
            }
            writer.Close();
            if (attachments.Length > 0)
            {
                StorageWriter.SetAttachments(path, 1, attachments);
            }
            return path;
        }
    }
}
