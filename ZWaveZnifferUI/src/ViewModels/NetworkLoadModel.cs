/*
 * Builds a network-load series by counting send-data and receive-data frames in fixed windows of
 * PerSeconds seconds, 30 by default. StoreUpItem is fed frames in order with their reference. When
 * a frame lands past the current window, it appends a NetRef with that window's rate to
 * NetworkLoadFramesTotal, plus a zero entry after a long gap. The view binds NetworkLoadFrames,
 * which RefreshBindCollection points at the total collection. Clear resets the window state and
 * empties the total, so a new run starts from its first frame.
 */
namespace ZWaveZnifferUI.ViewModels
{
    using System;
    using Utils;
    using Utils.UI;
    using Utils.UI.Bind;
    using ZWave.ZnifferApplication;
    using ZWave.Enums;
    using ZWaveZniffer.Interfaces;
    using ZWaveZnifferUI;

    public class NetworkLoadModel : EntityBase, INetworkLoadModel
    {
        private int _perSeconds = 30;

        /// <summary>
        /// DateTime.MinValue means no counted frame has arrived yet; the first counted frame
        /// becomes the window start.
        /// </summary>
        private DateTime prev = DateTime.MinValue;

        private ISubscribeCollectionFactory _subscribeCollectionFactory;

        private ISubscribeCollection<NetRef> _networkLoadFrames;

        private bool _scrollToEnd;

        /// <summary>
        /// Counts frames since the window start, including the frame that opened the current
        /// window.
        /// </summary>
        private double counter;

        private ISubscribeCollection<NetRef> _networkLoadFramesTotal { get; set; }

        public string Name { get; set; }

        public ISubscribeCollection<NetRef> NetworkLoadFramesTotal
        {
            get { return this._networkLoadFramesTotal; }
            set
            {
                this._networkLoadFramesTotal = value;
                this.RaisePropertyChanged("NetworkLoadFramesTotal");
            }
        }

        public ISubscribeCollection<NetRef> NetworkLoadFrames
        {
            get { return this._networkLoadFrames; }
            set
            {
                this._networkLoadFrames = value;
                this.RaisePropertyChanged("NetworkLoadFrames");
            }
        }

        public int PerSeconds
        {
            get { return this._perSeconds; }
            set
            {
                this._perSeconds = value;
                this.Notify(nameof(this.PerSeconds));
            }
        }

        public bool ScrollToEnd
        {
            get { return this._scrollToEnd; }
            set
            {
                this._scrollToEnd = value;
                this.RaisePropertyChanged("ScrollToEnd");
            }
        }

        public NetworkLoadModel()
        {
            this._subscribeCollectionFactory = new UCollectionFactory();

            this.NetworkLoadFramesTotal = this._subscribeCollectionFactory.Create<NetRef>();
        }

        public void Clear()
        {
            this.prev = DateTime.MinValue;
            this.counter = 0;

            this.NetworkLoadFramesTotal.Clear();
        }

        public void StoreUpItem(DataItem dataItem, IntRef itemRef)
        {
            // Frames of any other API type are ignored and do not move the window.
            if (dataItem.ApiType == ApiTypes.SendDataRequest || dataItem.ApiType == ApiTypes.ReceiveDataRequest)
            {
                ++this.counter;

                if (this.prev == DateTime.MinValue)
                {
                    this.prev = dataItem.CreatedAt;
                }

                double sec = (dataItem.CreatedAt - this.prev).TotalSeconds;
                // The comparison is strict, so a frame exactly PerSeconds after the window start
                // still belongs to the current window.
                if (sec > this.PerSeconds)
                {
                    // The current frame is excluded from the closed window by the minus one. With
                    // PerSeconds 30 and counter 46, the result is 45 / 30 + 1 = 2.5, which the
                    // ushort cast stores as 2.
                    var r = new NetRef(itemRef.Value) { Delta = (ushort)((this.counter - 1) / this.PerSeconds + 1) };
                    this._networkLoadFramesTotal.Add(r);

                    // A gap of more than two windows, such as 75 seconds against 30, adds a second
                    // entry with Delta 0 at the same frame reference.
                    if (sec > 2 * this.PerSeconds)
                    {
                        r = new NetRef(itemRef.Value) { Delta = 0 };
                        this._networkLoadFramesTotal.Add(r);   
                    }

                    // The current frame opens the new window. prev moves on by whole windows, up
                    // to the one this frame falls in, so the windows stay aligned.
                    this.counter = 1;
                    // For example, sec 75 with PerSeconds 30 moves prev forward by Floor(2.5) * 30
                    // = 60 seconds, which leaves this frame 15 seconds into its window.
                    this.prev = this.prev.AddSeconds(Math.Floor(sec / this.PerSeconds) * this.PerSeconds);
                }
            }
        }

        public void RefreshBindCollection()
        {
            // Assigns the same collection instance and raises the change, so bound views reread
            // it. Until the first call, NetworkLoadFrames is null.
            this.NetworkLoadFrames = this.NetworkLoadFramesTotal;
        }
    }
}
