using System.Collections.ObjectModel;
using Utils;

namespace ZWaveZniffer.Interfaces
{
  /// <summary>
  /// Interface IDiscoverIpDevicesModel
  /// </summary>
  public interface IDiscoverIpDevicesModel
  {
    /// <summary>
    /// Gets or sets the data sources.
    /// </summary>
    /// <value>The data sources.</value>
    ObservableCollection<SelectableItem<Utils.IDataSource>> DataSources { get; set; }
    /// <summary>
    /// Discovers the TCP addresses.
    /// </summary>
    void DiscoverTcpAddresses();
  }
}
