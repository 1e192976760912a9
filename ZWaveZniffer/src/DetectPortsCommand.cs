using System.Threading;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    /// <summary>
    /// Probes every listed serial port in the background for a sniffer module and its version.
    /// </summary>
    public class DetectPortsCommand : CommandDataSourceBase
    {
        public DetectPortsCommand(IDataSourceService dataSourceService) : base(dataSourceService) { UseBackgroundThread = true; }

        /// <summary>
        /// Cancelling skips the ports not yet probed.
        /// </summary>
        protected override bool CanCancelInner(object parameter) { return true; }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            DataSourceModel.BusyMessage = "Detecting...";
            DataSourceService.DetectPorts(cancellationToken);
        }
    }
}
