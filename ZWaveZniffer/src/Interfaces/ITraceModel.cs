using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Utils;
using ZWave;
using ZWave.Xml.FrameHeader;
using ZWave.Xml.Application;
using ZWave.ZnifferApplication;
using ZWaveZniffer.Colors;
using ZWaveZniffer.Enums;
using Utils.UI.Bind;

namespace ZWaveZniffer.Interfaces
{
  /// <summary>
  /// Contract for one trace view, covering frame storage, filtering, finding, selection,
  /// highlighting and saving to file.
  /// </summary>
  public interface ITraceModel
  {
    /// <summary>
    /// Shared definitions and security state. IZnifferContainer and IZnifferService expose
    /// properties of the same types.
    /// </summary>
    ColorSettings ColorSettings { get; set; }
    FrameDefinition FrameDefinition { get; set; }
    ZWaveDefinition ZWaveDefinition { get; set; }
    SecurityManager SecurityManager { get; set; }

    /// <summary>
    /// Session names are keyed by int, but the save methods take a byte sessionId. Ids above 255
    /// can be listed here but cannot be passed to a save.
    /// </summary>
    IDictionary<int, string> Sessions { get; set; }
    /// <summary>
    /// Gets or sets the innerZnifferFrames.
    /// </summary>
    /// <value>The innerZnifferFrames.</value>
    DataItemsCollection InnerZnifferFrames { get; set; }
    IntRef GoToItem { get; set; }
    /// <summary>
    /// Gets or sets the innerZnifferFrames.
    /// </summary>
    /// <value>The innerZnifferFrames.</value>
    ISubscribeCollection<IntRef> ZnifferFrames { get; set; }
    /// <summary>
    /// Non-generic list, so its items need a cast before use.
    /// </summary>
    IList SelectedItems { get; set; }
    /// <summary>
    /// Separate models for filtering and for finding. By name, each pairs with FilterObject or
    /// FindFilterObject.
    /// </summary>
    IFilterModel FilterModel { get; }
    IFilterModel FindFilterModel { get; }
    /// <summary>
    /// Gets or sets the filter object.
    /// </summary>
    /// <value>The filter object.</value>
    FilterObject FilterObject { get; set; }
    FilterObject FindFilterObject { get; set; }

    /// <summary>
    /// Gets or sets the settings.
    /// </summary>
    /// <value>The settings.</value>
    ITraceSettingsModel Settings { get; set; }
    /// <summary>
    /// Gets or sets the highlight settings.
    /// </summary>
    /// <value>The highlight settings.</value>
    HighlightModel HighlightModel { get; set; }
    /// <summary>
    /// Three selection references: the current one, one set by the user and one set automatically.
    /// IsUserSelectedItemProcessing flags that a user selection is being handled.
    /// </summary>
    IntRef SelectedItem { get; set; }
    IntRef UserSelectedItem { get; set; }
    IntRef AutoSelectedItem { get; set; }
    bool IsUserSelectedItemProcessing { get; set; }
    bool IsAutoSizeColumns { get; set; }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>The name.</value>
    string Name { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether [scroll to end].
    /// </summary>
    /// <value><c>true</c> if [scroll to end]; otherwise, <c>false</c>.</value>
    bool ScrollToEnd { get; set; }

    /// <summary>
    /// Saves the filtered frames.
    /// </summary>
    /// <param name="fileName">Name of the file.</param>
    /// <param name="storageHeader">The storage header.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    void SaveFilteredFrames(string fileName, StorageHeader storageHeader, byte sessionId, CancellationToken cancellationToken);
    /// <summary>
    /// Saves the selected frames.
    /// </summary>
    /// <param name="fileName">Name of the file.</param>
    /// <param name="storageHeader">The storage header.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    void SaveSelectedFrames(string fileName, StorageHeader storageHeader, byte sessionId, CancellationToken cancellationToken);
    /// <summary>
    /// Stores up item.
    /// </summary>
    /// <param name="dataItem">The item.</param>
    /// <param name="position">The position.</param>
    void StoreUpItem(DataItem dataItem, IntRef position);
    /// <summary>
    /// Highlights as frame.
    /// </summary>
    /// <param name="dataItem">The data item.</param>
    /// <param name="mode">The mode.</param>
    void HighlightAsFrame(DataItem dataItem, HighlightFrameModes mode);
    /// <summary>
    /// Highlights the specific frame.
    /// </summary>
    /// <param name="item">The item.</param>
    void HighlightSpecificFrameTmp(IntRef item);
    /// <summary>
    /// Gets the innerZnifferFrames.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>ISubscribeCollection&lt;IntRef&gt;.</returns>
    ISubscribeCollection<IntRef> GetZnifferFrames(CancellationToken cancellationToken);
    /// <summary>
    /// Clears this instance.
    /// </summary>
    void Clear();
  }
}
