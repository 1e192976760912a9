using Utils;
using Utils.UI.Bind;
using ZWave.ZnifferApplication;

namespace ZWaveZniffer.Interfaces
{
  /// <summary>
  /// View model for network load. StoreUpItem takes a data item paired with an IntRef position, and
  /// Clear and RefreshBindCollection manage the bound NetworkLoadFrames collection.
  /// </summary>
  public interface INetworkLoadModel
  {
    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>The name.</value>
    string Name { get; set; }
    /// <summary>
    /// Gets or sets the network load frames.
    /// </summary>
    /// <value>The network load frames.</value>
    ISubscribeCollection<NetRef> NetworkLoadFrames { get; set; }
    /// <summary>
    /// Time base for the load figures, in whole seconds as its name says.
    /// </summary>
    int PerSeconds { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether [scroll to end].
    /// </summary>
    /// <value><c>true</c> if [scroll to end]; otherwise, <c>false</c>.</value>
    bool ScrollToEnd { get; set; }
    void Clear();
    /// <summary>
    /// Stores up item.
    /// </summary>
    /// <param name="dataItem">The data item.</param>
    /// <param name="itemRef">The item reference.</param>
    void StoreUpItem(DataItem dataItem, IntRef itemRef);
    void RefreshBindCollection();
  }
}
