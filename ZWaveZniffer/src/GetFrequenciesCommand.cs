/*
 * Fills the zniffer model's frequency list. When the capture source is a serial port, a temporary
 * zniffer session connects to it, reads the version and asks the module for its frequencies. The
 * answer is stored on the data source model, and the list is built from the current frequency and
 * the module's codes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using Utils.UI;
using ZWave;
using ZWave.Layers;
using ZWave.Layers.Session;
using ZWave.Layers.Transport;
using ZWave.Xml.FrameHeader;
using ZWave.ZnifferApplication;
using ZWaveZniffer.Interfaces;
using ZWaveZniffer.Services;

namespace ZWaveZniffer
{
    public class GetFrequenciesCommand : CommandBaseEx
    {
        public GetFrequenciesCommand(IZnifferService znifferService)
            : base(znifferService)
        {
            // Disabled in both the Started and Paused states.
            SetCanExecute(param => (
                ZnifferModel.State != AppDocumentStates.Started &&
                ZnifferModel.State != AppDocumentStates.Paused));
        }

        /// <summary>The container's, which chooses the frequencies to list.</summary>
        public DataSourceService DataSourceService { get; set; }

        #region Overrides
        /// <summary>
        /// Asks the module on the capture's port, free while the capture is not started, and lists
        /// what DataSourceService.GetRadioFrequencies chooses from its answer: none without one.
        /// </summary>
        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            // Starts empty, so a non-serial source, a failed connect or a failed version query
            // stores an empty dictionary and passes null codes.
            var answer = new Dictionary<byte, RFrequency>();
            byte[] codes = null;
            RadioFrequency current;
            if (ZnifferModel.DataSource is SerialPortDataSource port)
            {
                // The client is disposed as soon as the query ends, before the list is built.
                using (var client = new ZnifferApplicationLayer(new SessionLayer(), new ZnifferFrameLayer(null), new SerialPortTransportLayer()).CreateZniffer())
                {
                    // Frequencies are asked for only after the connect returns Done and GetVersion
                    // returns true.
                    if (client.Connect(port) == CommunicationStatuses.Done && client.GetVersion())
                    {
                        answer = client.GetFrequencies();
                        codes = client.Frequencies;
                    }
                }
            }
            DataSourceService.DataSourceModel.FrequencyDictionary = answer;
            var frequencies = DataSourceService.GetRadioFrequencies(out current, ZnifferModel.CurrentFrequency, codes);
            // Reuses the existing collection when there is one and clears it, so anything holding
            // that collection sees the new items.
            ZnifferModel.Frequencies = ZnifferModel.Frequencies ?? new ObservableCollection<RadioFrequency>();
            ZnifferModel.Frequencies.Clear();
            foreach (var frequency in frequencies)
                ZnifferModel.Frequencies.Add(frequency);
        }
        #endregion
    }
}
