/*
 * Dialog model that finds J-Link devices over UDP and offers each one as a selectable TCP data
 * source. DiscoverCommand runs DiscoverTcpAddresses, which maps each discovered endpoint to a
 * SocketDataSource and replaces the contents of DataSources. OkCommand only invokes Close, which
 * the host assigns. SelectedAddress is a separate bound string that discovery does not fill.
 */
namespace ZWaveZnifferUI.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Utils;
    using Utils.UI;
    using ZWave.Layers;
    using ZWaveZniffer;
    using ZWaveZniffer.Interfaces;

    public class DiscoverIpDevicesViewModel : EntityBase, IDialogModel, IDiscoverIpDevicesModel
    {
        private string _selectedAddress;

        private ObservableCollection<SelectableItem<IDataSource>> _dataSources;

        public Action Close { get; set; }

        public CommandBase OkCommand { get; set; }

        public CommandBase DiscoverCommand { get; set; }

        public DiscoverIpDevicesViewModel()
        {
            this.OkCommand = new CommandBase((x, y) => this.Close(), null);
            this.DiscoverCommand = new CommandBase((x, y) => this.DiscoverTcpAddresses(), null);
        }

        public string SelectedAddress
        {
            get => this._selectedAddress;

            set
            {
                this._selectedAddress = value;
                this.RaisePropertyChanged("SelectedAddress");
            }
        }

        public ObservableCollection<SelectableItem<IDataSource>> DataSources
        {
            // Created lazily on the first read. Even after null is assigned, the next read creates
            // an empty collection, so the getter never returns null.
            get { return this._dataSources ?? (this._dataSources = new ObservableCollection<SelectableItem<IDataSource>>()); }

            set
            {
                this._dataSources = value;
                this.Notify(nameof(this.DataSources));
            }
        }

        public void DiscoverTcpAddresses()
        {
            var udpEndPoints = new UdpJLinkDiscoveryService().DiscoverTcpDevices();
            // Each endpoint becomes a source at its IP address on the fixed port 4901, described
            // as "J-Link " followed by the serial number; serial 123, for example, gives "J-Link
            // 123".
            var dataSources = udpEndPoints.Select(endPoint => new SocketDataSource(endPoint.IPAddress.ToString(), 4901)
                                                                  { Description = "J-Link " + endPoint.SerialNo })
                                          .ToArray();

            if (dataSources != null)
            {
                // Clearing first means a repeated discovery replaces the previous list instead of
                // appending to it. If no device answers, the list is left empty.
                this.DataSources.Clear();
                foreach (var dataSource in dataSources)
                {
                    // Each item wraps a new SocketDataSource copied from the entry's name, port
                    // and description, not the array entry itself.
                    this.DataSources.Add(new SelectableItem<IDataSource>(
                                             new SocketDataSource(dataSource.SourceName, dataSource.Port)
                                                 { Description = dataSource.Description }));
                }
            }
        }
    }
}
