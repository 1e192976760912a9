using System.Threading;
using ZWave.Xml.FrameHeader;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    /// <summary>
    /// Selects the frequency a capture starts on.
    /// </summary>
    public class FreqSelectCommand : CommandDataSourceBase
    {
        public FreqSelectCommand(IDataSourceService dataSourceService) : base(dataSourceService) { }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            // The first frequency whose name equals the parameter becomes current; no match leaves
            // the current frequency unchanged.
            if (DataSourceModel.Frequencies != null)
                foreach (RadioFrequency frequency in DataSourceModel.Frequencies)
                    if (frequency?.Name != null && frequency.Name == (string)parameter)
                    {
                        DataSourceModel.CurrentFrequency = frequency;
                        break;
                    }
        }
    }
}
