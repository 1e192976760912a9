namespace ZWaveZnifferUI.ViewModels
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Utils;
    using Utils.UI;
    using Utils.UI.Bind;
    using ZWave;
    using ZWave.Enums;
    using ZWave.Layers;
    using ZWave.Xml.Application;
    using ZWave.Xml.FrameHeader;
    using ZWave.ZnifferApplication;
    using ZWave.ZnifferApplication.Enums;
    using ZWaveZniffer;
    using ZWaveZniffer.Colors;
    using ZWaveZniffer.Enums;
    using ZWaveZniffer.Interfaces;

    /// <summary>
    /// One view of a trace: the frames of the store that pass its filter, its selection, find and
    /// highlight state, and saving of frames to a trace file. Uses no WPF type, so it runs without
    /// a dispatcher.
    /// </summary>
    public class TraceViewModel : EntityBase, ITraceModel
    {
        /// <summary>
        /// Markers of the 4.x sniffer record that ZnifferFrame4xParser reads back.
        /// </summary>
        private const byte DataSof = 0x21;
        private const byte Sof = 0x01;
        private const byte WakeupStart = 0x04;
        private const byte WakeupStop = 0x05;
        private const byte WakeupData = 0x02;
        private const byte Data = 0x03;

        private readonly ISubscribeCollectionFactory _subscribeCollectionFactory = new UCollectionFactory();
        private readonly object _viewLock = new object();

        /// <summary>
        /// Store positions below this one have been taken into the shown frames (or left out by the
        /// filter).
        /// </summary>
        private int _shownUpTo;

        /// <summary>
        /// The last collection built by GetZnifferFrames, the store position its walk ended at and
        /// the frames it counted, until it is shown.
        /// </summary>
        private ISubscribeCollection<IntRef> _builtFrames;
        private int _builtUpTo;
        private int _builtCount;

        private ISubscribeCollection<IntRef> _znifferFrames;
        private IntRef _goToItem;
        private IntRef _selectedItem;
        private IList _selectedItems;
        private FilterObject _filterObject;
        private ITraceSettingsModel _settings;
        private string _name;
        private bool _scrollToEnd;
        private bool _isAutoSizeColumns;

        public TraceViewModel(DataItemsCollection innerZnifferFrames, IDictionary<int, string> sessions, ColorSettings colorSettings, FrameDefinition frameDefinition, ZWaveDefinition zWaveDefinition, SecurityManager securityManager)
        {
            this.InnerZnifferFrames = innerZnifferFrames;
            this.Sessions = sessions;
            this.ColorSettings = colorSettings;
            this.FrameDefinition = frameDefinition;
            this.ZWaveDefinition = zWaveDefinition;
            this.SecurityManager = securityManager;

            this.FilterObject = new FilterObject();
            this.FindFilterObject = new FilterObject();
            this.FilterModel = new FilterViewModel();
            this.FindFilterModel = new FilterViewModel();
            this.HighlightModel = new HighlightModel(() => this.RaisePropertyChanged("HighlightModel"));
            this.Settings = new TraceSettings();
            this.ZnifferFrames = this._subscribeCollectionFactory.Create<IntRef>();
        }

        #region Commands

        public AutoSizeCommand AutoSizeCommand { get; set; }
        public ColumnFilterCommand ColumnFilterCommand { get; set; }
        public ColumnFilterClearCommand ColumnFilterClearCommand { get; set; }
        public HSrcCommand HSrcCommand { get; set; }
        public HDestCommand HDestCommand { get; set; }
        public HSrcDestCommand HSrcDestCommand { get; set; }
        public HCmdClassCommand HCmdClassCommand { get; set; }
        public HCmdCommand HCmdCommand { get; set; }
        public HSpanThreadCommand HSpanThreadCommand { get; set; }
        public HClearCommand HClearCommand { get; set; }
        public FNodeIdCommand FNodeIdCommand { get; set; }
        public FNodeIdClearCommand FNodeIdClearCommand { get; set; }
        public FHomeIdCommand FHomeIdCommand { get; set; }
        public FHomeIdClearCommand FHomeIdClearCommand { get; set; }
        public OnSelectedItemsChangedCommand OnSelectedItemsChangedCommand { get; set; }

        #endregion

        #region ITraceModel Members

        public ColorSettings ColorSettings { get; set; }
        public FrameDefinition FrameDefinition { get; set; }
        public ZWaveDefinition ZWaveDefinition { get; set; }
        public SecurityManager SecurityManager { get; set; }
        public IDictionary<int, string> Sessions { get; set; }
        public DataItemsCollection InnerZnifferFrames { get; set; }

        /// <summary>
        /// Every assignment is announced, null included (a null only refreshes the shown rows).
        /// </summary>
        public IntRef GoToItem
        {
            get { return this._goToItem; }
            set
            {
                this._goToItem = value;
                this.RaisePropertyChanged("GoToItem");
            }
        }

        /// <summary>
        /// When the collection built by the last GetZnifferFrames is shown, the frames stored up
        /// since its walk ended are taken over from the store, and the selected frame is scrolled
        /// into view.
        /// </summary>
        public ISubscribeCollection<IntRef> ZnifferFrames
        {
            get { return this._znifferFrames; }
            set
            {
                IntRef scrollToItem = null;
                lock (this._viewLock)
                {
                    if (value != null && value == this._builtFrames)
                    {
                        this.FilterObject.FilteredCount = this._builtCount;
                        for (int position = this._builtUpTo; position < this._shownUpTo; position++)
                        {
                            var item = new IntRef(position);
                            if (this.IsShown(this.InnerZnifferFrames.GetItem(item)))
                            {
                                value.Add(item);
                            }
                        }
                        this._shownUpTo = Math.Max(this._shownUpTo, this._builtUpTo);
                        this._builtFrames = null;
                        if (this.SelectedItem != null)
                        {
                            scrollToItem = value.FirstOrDefault(x => x.Value == this.SelectedItem.Value);
                        }
                    }
                    this._znifferFrames = value;
                }
                this.RaisePropertyChanged("ZnifferFrames");
                if (scrollToItem != null)
                {
                    this.ScrollToItem = scrollToItem;
                    this.RaisePropertyChanged("ScrollToItem");
                }
            }
        }

        /// <summary>
        /// The frame the view scrolls to after its frames were rebuilt.
        /// </summary>
        public object ScrollToItem { get; private set; }

        public IList SelectedItems
        {
            get { return this._selectedItems; }
            set
            {
                this._selectedItems = value;
                this.RaisePropertyChanged("SelectedItems");
            }
        }

        public IFilterModel FilterModel { get; private set; }
        public IFilterModel FindFilterModel { get; private set; }

        public FilterObject FilterObject
        {
            get { return this._filterObject; }
            set
            {
                this._filterObject = value;
                this.RaisePropertyChanged("FilterObject");
            }
        }

        public FilterObject FindFilterObject { get; set; }

        public ITraceSettingsModel Settings
        {
            get { return this._settings; }
            set
            {
                this._settings = value;
                this.RaisePropertyChanged("Settings");
            }
        }

        public HighlightModel HighlightModel { get; set; }

        public IntRef SelectedItem
        {
            get { return this._selectedItem; }
            set
            {
                this._selectedItem = value;
                this.RaisePropertyChanged("SelectedItem");
            }
        }

        public IntRef UserSelectedItem { get; set; }
        public IntRef AutoSelectedItem { get; set; }
        public bool IsUserSelectedItemProcessing { get; set; }

        /// <summary>
        /// Each true assignment asks the view to size its columns again.
        /// </summary>
        public bool IsAutoSizeColumns
        {
            get { return this._isAutoSizeColumns; }
            set
            {
                this._isAutoSizeColumns = value;
                this.RaisePropertyChanged("IsAutoSizeColumns");
            }
        }

        public string Name
        {
            get { return this._name; }
            set
            {
                this._name = value;
                this.RaisePropertyChanged("Name");
            }
        }

        /// <summary>
        /// Each assignment asks the view to scroll to the last frame.
        /// </summary>
        public bool ScrollToEnd
        {
            get { return this._scrollToEnd; }
            set
            {
                this._scrollToEnd = value;
                this.RaisePropertyChanged("ScrollToEnd");
            }
        }

        public void SaveFilteredFrames(string fileName, StorageHeader storageHeader, byte sessionId, CancellationToken cancellationToken)
        {
            this.SaveFrames(this.ZnifferFrames.ToArray(), fileName, storageHeader, sessionId, cancellationToken);
        }

        /// <summary>
        /// The frames are written in trace order, whatever order they were selected in.
        /// </summary>
        public void SaveSelectedFrames(string fileName, StorageHeader storageHeader, byte sessionId, CancellationToken cancellationToken)
        {
            this.SaveFrames(this.SelectedItems.OfType<IntRef>().OrderBy(x => x.Value).ToArray(), fileName, storageHeader, sessionId, cancellationToken);
        }

        /// <summary>
        /// Frames come in store order; one already taken into the view (again, for another view) is
        /// skipped.
        /// </summary>
        public void StoreUpItem(DataItem dataItem, IntRef position)
        {
            lock (this._viewLock)
            {
                if (position.Value >= this._shownUpTo)
                {
                    this._shownUpTo = position.Value + 1;
                    if (this.IsShown(dataItem))
                    {
                        this.ZnifferFrames?.Add(position);
                    }
                }
            }
        }

        /// <summary>
        /// Source and destination highlights exclude each other; command class, command and span
        /// thread add to them. Without a frame only Clear does anything.
        /// </summary>
        public void HighlightAsFrame(DataItem dataItem, HighlightFrameModes mode)
        {
            var highlight = this.HighlightModel;
            if (mode == HighlightFrameModes.Clear)
            {
                highlight.HasSourceId = false;
                highlight.HasDestinationId = false;
                highlight.HasSourceDestinationId = false;
                highlight.HasCmdClassId = false;
                highlight.HasCmdId = false;
                highlight.HasSpanThreadId = false;
                return;
            }
            if (dataItem == null)
            {
                return;
            }
            switch (mode)
            {
                case HighlightFrameModes.Source:
                case HighlightFrameModes.Destination:
                case HighlightFrameModes.SourceDestination:
                    highlight.HomeId = dataItem.HomeId;
                    highlight.SourceId = dataItem.Source;
                    highlight.DestinationId = dataItem.Destination;
                    highlight.HasSourceDestinationId = mode == HighlightFrameModes.SourceDestination;
                    highlight.HasSourceId = mode != HighlightFrameModes.Destination;
                    highlight.HasDestinationId = mode != HighlightFrameModes.Source;
                    break;
                case HighlightFrameModes.CommandClass:
                case HighlightFrameModes.Command:
                    // The same bytes HighlightConverter compares: in ZwaveKeep frames the command
                    // class sits at 3 or 4 after the routing byte, elsewhere it opens the last
                    // payload.
                    var payload = dataItem.LastPayload;
                    int classIndex = 0, commandIndex = 1;
                    if (dataItem.ApiType == ApiTypes.ZwaveKeep)
                    {
                        payload = dataItem.Payload;
                        if (payload != null && payload.Length > 1)
                        {
                            classIndex = payload[1] > 0 ? 3 : 4;
                            commandIndex = payload[1] > 0 ? 2 : 3;
                        }
                    }
                    if (payload != null && payload.Length > classIndex)
                    {
                        highlight.CmdClassId = payload[classIndex];
                        highlight.HasCmdClassId = true;
                        var hasCommand = mode == HighlightFrameModes.Command && payload.Length > commandIndex;
                        if (hasCommand)
                        {
                            highlight.CmdId = payload[commandIndex];
                        }
                        highlight.HasCmdId = hasCommand;
                    }
                    break;
                case HighlightFrameModes.SpanThread:
                    var span = dataItem.Span as SpanRecord;
                    if (span != null)
                    {
                        highlight.SpanThreadId = span.SyncId;
                    }
                    highlight.HasSpanThreadId = span != null;
                    break;
            }
        }

        /// <summary>
        /// Marks one frame by its store position; null removes the mark.
        /// </summary>
        public void HighlightSpecificFrameTmp(IntRef item)
        {
            if (item != null)
            {
                this.HighlightModel.ItemIndex = item.Value;
            }
            this.HighlightModel.HasItemIndex = item != null;
        }

        /// <summary>
        /// Walks the whole store up to its end as it is when reached, keeping the frames that pass
        /// the filter when the filter is enabled. Cancelled, it answers the frames shown now.
        /// </summary>
        public ISubscribeCollection<IntRef> GetZnifferFrames(CancellationToken cancellationToken)
        {
            var frames = this._subscribeCollectionFactory.Create<IntRef>();
            var isFilter = this.FilterObject.IsEnabled;
            var count = 0;
            var position = 0;
            for (; position < this.InnerZnifferFrames.GetCurrrentPosition(); position++)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return this.ZnifferFrames;
                }
                var item = new IntRef(position);
                if (!isFilter)
                {
                    frames.Add(item);
                }
                else
                {
                    var dataItem = this.InnerZnifferFrames.GetItem(item);
                    if (dataItem != null && this.FilterObject.IsMatch(dataItem))
                    {
                        frames.Add(item);
                        count++;
                    }
                }
            }
            lock (this._viewLock)
            {
                this._builtFrames = frames;
                this._builtUpTo = position;
                this._builtCount = count;
            }
            return frames;
        }

        /// <summary>
        /// Empties the view and its selection; the store itself is cleared by its owner.
        /// </summary>
        public void Clear()
        {
            lock (this._viewLock)
            {
                this._shownUpTo = 0;
                this._builtFrames = null;
                this.FilterObject.FilteredCount = 0;
                this.ZnifferFrames?.Clear();
            }
            this.SelectedItems = null;
            this.SelectedItem = null;
            this.UserSelectedItem = null;
            this.AutoSelectedItem = null;
        }

        #endregion

        /// <summary>
        /// True when the frame is to be shown; an enabled filter counts the frames it lets pass.
        /// </summary>
        private bool IsShown(DataItem dataItem)
        {
            if (!this.FilterObject.IsEnabled)
            {
                return true;
            }
            if (dataItem != null && this.FilterObject.IsMatch(dataItem))
            {
                this.FilterObject.FilteredCount++;
                return true;
            }
            return false;
        }

        private void SaveFrames(IntRef[] items, string fileName, StorageHeader storageHeader, byte sessionId, CancellationToken cancellationToken)
        {
            using (var writer = new StorageWriter())
            {
                writer.Open(fileName, storageHeader);
                foreach (var item in items)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }
                    var dataItem = this.InnerZnifferFrames.GetItem(item);
                    if (dataItem != null)
                    {
                        writer.Write(ToDataChunk(dataItem, sessionId));
                    }
                }
                writer.Close();
            }
        }

        /// <summary>
        /// Radio frames (from a sniffer or a network adapter) are written as 4.x sniffer records,
        /// which the file service reads back into the same frames; any other frame keeps its API
        /// type and bytes, with its direction (kept in Channel for these).
        /// </summary>
        private static DataChunk ToDataChunk(DataItem dataItem, byte sessionId)
        {
            var data = dataItem.DataBuffer ?? new byte[0];
            if (dataItem.ApiType != ApiTypes.Zniffer && dataItem.ApiType != ApiTypes.Pti && dataItem.ApiType != ApiTypes.PtiAlt)
            {
                return new DataChunk(data, sessionId, dataItem.Channel == 1, dataItem.ApiType, dataItem.CreatedAt);
            }
            var record = new List<byte>();
            var systime = new[] { (byte)(dataItem.Systime >> 8), (byte)dataItem.Systime };
            var speedChannel = (byte)((dataItem.Speed & 0x1F) | (dataItem.Channel << 5));
            if (dataItem.WakeUpBeamType == WakeUpBeamTypes.WakeUpStop)
            {
                record.AddRange(new[] { DataSof, WakeupStop, systime[0], systime[1], dataItem.Rssi });
            }
            else
            {
                var type = dataItem.WakeUpBeamType == WakeUpBeamTypes.WakeUpStart ? WakeupStart : Sof;
                record.AddRange(new[] { DataSof, type, systime[0], systime[1], speedChannel, dataItem.Frequency, dataItem.Rssi });
                if (type == Sof)
                {
                    record.AddRange(dataItem.WakeupCounter > 0 ? new[] { DataSof, WakeupData } : new[] { DataSof, Data, (byte)data.Length });
                }
            }
            record.AddRange(data);
            return new DataChunk(record.ToArray(), sessionId, false, ApiTypes.Zniffer, dataItem.CreatedAt);
        }
    }
}
