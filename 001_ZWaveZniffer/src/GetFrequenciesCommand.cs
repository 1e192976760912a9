using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Utils.UI;
using ZWave;
using ZWave.Layers;
using ZWave.Layers.Session;
using ZWave.Layers.Transport;
using ZWave.Xml.FrameHeader;
using ZWave.ZnifferApplication;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    public class GetFrequenciesCommand : CommandBaseEx
    {
        public GetFrequenciesCommand(IZnifferService znifferService)
            : base(znifferService)
        {
            // Unavailable while a capture is Started or Paused.
            SetCanExecute(param => (
                ZnifferModel.State != AppDocumentStates.Started &&
                ZnifferModel.State != AppDocumentStates.Paused));
        }

        #region Overrides
        /// <summary>
        /// Asks the module on the capture's port, free while the capture is not started; without its
        /// answer the definition's frequencies are listed, chosen as DataSourceService.GetRadioFrequencies
        /// chooses them (test frequencies only for a system version).
        /// </summary>
        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            var answer = new Dictionary<byte, RFrequency>();
            byte[] codes = null;
            if (ZnifferModel.DataSource is SerialPortDataSource port)
            {
                using (var client = new ZnifferApplicationLayer(new SessionLayer(), new ZnifferFrameLayer(null), new SerialPortTransportLayer()).CreateZniffer())
                {
                    if (client.Connect(port) == CommunicationStatuses.Done && client.GetVersion())
                    {
                        answer = client.GetFrequencies();
                        codes = client.Frequencies;
                    }
                }
            }
            var frequencies = answer.Count > 0
                ? answer.Select(x => new RadioFrequency(x.Key) { Name = x.Value.Name, Text = x.Value.Name })
                : ZnifferService.FrameDefinition.RadioFrequency.Where(x => codes == null || codes.Contains(x.Code));
            var isSystemVersion = ZnifferService.ZWaveDefinition?.CommandClasses.FirstOrDefault(x => x.KeyId == 1)?.Command.FirstOrDefault(x => x.Name == "ASSIGN_ID")?.Param?.Count > 0;
            ZnifferModel.Frequencies = ZnifferModel.Frequencies ?? new ObservableCollection<RadioFrequency>();
            ZnifferModel.Frequencies.Clear();
            foreach (var frequency in frequencies.Where(x => isSystemVersion || !(x.Name != null && x.Name.Length > 2 && x.Name.StartsWith("TF"))))
                ZnifferModel.Frequencies.Add(frequency);
        }
        #endregion
    }
}
