using System.Collections.Generic;
using Utils.UI.Bind;

namespace ZWaveZniffer.Interfaces
{
  /// <summary>
  /// Interface ISocketAddressModel
  /// </summary>
  public interface ISocketAddressModel
  {
    /// <summary>
    /// Gets or sets the local address.
    /// </summary>
    /// <value>The local address.</value>
    SelectableItem<string> LocalAddress { get; set; }
    /// <summary>
    /// Gets or sets the local addresses.
    /// </summary>
    /// <value>The local addresses.</value>
    List<SelectableItem<string>> LocalAddresses { get; set; }
    /// <summary>
    /// Gets or sets the port.
    /// </summary>
    /// <value>The port.</value>
    string Port { get; set; }
    /// <summary>
    /// Gets the address.
    /// </summary>
    /// <value>The address.</value>
    string Address { get; }
  }
}
