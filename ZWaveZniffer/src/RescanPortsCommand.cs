/*
 * Asks the data source service for all available data sources and passes the result straight to
 * UpdatePorts.
 */
using System.Threading;

// ReSharper disable once CheckNamespace
namespace ZWaveZniffer
{
    public class RescanPortsCommand : CommandDataSourceBase
    {
        public RescanPortsCommand(Interfaces.IDataSourceService dataSourceService) : base(dataSourceService) { }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            DataSourceService.UpdatePorts(DataSourceService.GetAllAvailableDataSources());
        }
    }
}
