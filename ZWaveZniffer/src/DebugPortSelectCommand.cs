/*
 * Sets the current debug port to the entry of DebugPorts whose source name equals the string
 * parameter.
 */
using System.Threading;
using Utils;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    public class DebugPortSelectCommand : CommandDataSourceBase
    {
        // ReSharper disable once UnusedMember.Global
        public DebugPortSelectCommand(IDataSourceService dataSourceService) : base(dataSourceService) { }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            if (DataSourceModel.DebugPorts != null)
                foreach (IDataSource port in DataSourceModel.DebugPorts)
                    if (port?.SourceName != null)
                        if (port?.SourceName == (string)parameter)
                        {
                            // Only the first matching port is used. With a null list or no
                            // matching name, the current debug port keeps its value.
                            DataSourceModel.CurrentDebugPort = port;
                            break; 
                        }
        }
    }
}
