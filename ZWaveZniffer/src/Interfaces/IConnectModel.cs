using Utils.UI.Bind;

namespace ZWaveZniffer.Interfaces
{
  /// <summary>
  /// Interface IConnectModel
  /// </summary>
  public interface IConnectModel
  {
    /// <summary>
    /// Gets or sets the data sources.
    /// </summary>
    /// <value>The data sources.</value>
    ISubscribeCollection<SelectableItemWithComment<Utils.IDataSource>> DataSources { get; set; }
    /// <summary>
    /// Refreshes the data sources.
    /// </summary>
    void RefreshDataSources();
    /// <summary>
    /// Returns nothing, so any found addresses can only reach callers through state on this model,
    /// such as DataSources.
    /// </summary>
    void DiscoverZipAddresses();
  }
}
