/*
 * On a background thread, shows a "Get Frequencies" busy message and asks the data source service
 * to fill the frequencies for the current port. With no current port, only the message is set.
 */
using System.Threading;
using Utils;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    public class OnSelectedPortCommand : CommandDataSourceBase
    {
        const string selectIP = "Select IP...";

        public OnSelectedPortCommand(IDataSourceService dataSourceService) : base(dataSourceService) { UseBackgroundThread = true; }

        protected override void ExecuteInner (object parameter, CancellationToken cancellationToken)
        {
            DataSourceService.DataSourceModel.BusyMessage = "Get Frequencies";

            if (DataSourceModel.CurrentPort != null)
                DataSourceService.FillFrequencies(DataSourceModel.CurrentPort, cancellationToken);
        }
    }
}
