/*
 * Holds a socket address made of an entry chosen from LocalAddresses and a port string, and each
 * setter raises a change notification. Address joins the two as the item, a colon and the port;
 * item "host" with port "80", for example, gives "host:80".
 */
namespace ZWaveZnifferUI.ViewModels
{
    using System.Collections.Generic;
    using Utils.UI;
    using ZWaveZniffer;
    using ZWaveZniffer.Interfaces;

    public class SocketAddressViewModel : EntityBase, ISocketAddressModel
    {
        private SelectableItem<string> _localAddress;

        private string _port;

        private List<SelectableItem<string>> _localAddresses;

        /// <summary>
        /// Computed on each read from the current LocalAddress item and Port; no change
        /// notification is raised for Address itself.
        /// </summary>
        public string Address => this._localAddress.Item + ":" + this._port;

        public SelectableItem<string> LocalAddress
        {
            get { return this._localAddress; }
            set
            {
                this._localAddress = value;
                this.Notify(nameof(this.LocalAddress));
            }
        }

        public string Port
        {
            get { return this._port; }
            set
            {
                this._port = value;
                this.Notify(nameof(this.Port));
            }
        }

        public List<SelectableItem<string>> LocalAddresses
        {
            get { return this._localAddresses; }
            set
            {
                this._localAddresses = value;
                this.Notify(nameof(this.LocalAddresses));
            }
        }
    }
}
