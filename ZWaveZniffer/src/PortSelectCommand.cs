/*
 * Makes the port in Ports whose source name equals the string parameter the current port.
 */
using System.Threading;
using Utils;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    // Toggle serial port by given port number
    public class PortSelectCommand : CommandDataSourceBase
    {
        public PortSelectCommand(IDataSourceService dataSourceService) : base(dataSourceService) { }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            if (DataSourceModel.Ports != null)
                foreach (IDataSource port in DataSourceModel.Ports)
                    if (port?.SourceName != null)
                        if (port?.SourceName == (string)parameter)
                        {
                            // Only the first matching port is used. A null port list or a name
                            // that matches nothing leaves CurrentPort unchanged.
                            DataSourceModel.CurrentPort = port;
                            break;
                        }
        }
    }
}
