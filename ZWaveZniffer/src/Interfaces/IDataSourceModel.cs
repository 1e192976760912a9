using System;
using System.Collections.Generic;
using Utils.UI;
using ZWave.Xml.FrameHeader;

namespace ZWaveZniffer.Interfaces
{
  /// <summary>
  /// Interface IDataSourceModel
  /// </summary>
  public interface IDataSourceModel
  {
    #region Commands
    /// <summary>
    /// Gets or sets the active command.
    /// </summary>
    /// <value>The active command.</value>
    CommandBase ActiveCommand { get; set; }
    /// <summary>
    /// Gets or sets the cancel active command.
    /// </summary>
    /// <value>The cancel active command.</value>
    CommandBase CancelActiveCommand { get; set; }
    /// <summary>
    /// Gets or sets the show dialog.
    /// </summary>
    /// <value>The show dialog.</value>
    Func<object, DialogSettings, bool> ShowDialog { get; set; }

    #endregion

    #region State
    /// <summary>
    /// Gets or sets a value indicating whether this instance is busy.
    /// </summary>
    /// <value><c>true</c> if this instance is busy; otherwise, <c>false</c>.</value>
    bool IsBusy { get; set; }
    /// <summary>
    /// Gets or sets the busy message.
    /// </summary>
    /// <value>The busy message.</value>
    string BusyMessage { get; set; }
    /// <summary>
    /// Gets or sets a value indicating whether this instance is enabled.
    /// </summary>
    /// <value><c>true</c> if this instance is enabled; otherwise, <c>false</c>.</value>
    bool IsEnabled { get; set; }
    #endregion

    #region Data
    /// <summary>
    /// Gets or sets the ports.
    /// </summary>
    /// <value>The ports.</value>
    IList<Utils.IDataSource> Ports { get; set; }
    /// <summary>
    /// Gets or sets the debug ports.
    /// </summary>
    /// <value>The debug ports.</value>
    IList<Utils.IDataSource> DebugPorts { get; set; }
    /// <summary>
    /// Gets or sets the current debug port.
    /// </summary>
    /// <value>The current debug port.</value>
    Utils.IDataSource CurrentDebugPort { get; set; }
    /// <summary>
    /// Gets or sets the current dataSource.
    /// </summary>
    /// <value>The current dataSource.</value>
    Utils.IDataSource CurrentPort { get; set; }
    /// <summary>
    /// Gets or sets the current file.
    /// </summary>
    /// <value>The current file.</value>
    ZWave.Layers.FileDataSource CurrentFile { get; set; }
    /// <summary>
    /// Gets or sets the frequency dictionary.
    /// </summary>
    /// <value>The frequency dictionary.</value>
    Dictionary<byte, ZWave.RFrequency> FrequencyDictionary { get; set; }
    /// <summary>
    /// Gets or sets the frequencies.
    /// </summary>
    /// <value>The frequencies.</value>
    System.Collections.ObjectModel.ObservableCollection<RadioFrequency> Frequencies { get; set; }
    /// <summary>
    /// Gets or sets the current frequency.
    /// </summary>
    /// <value>The current frequency.</value>
    RadioFrequency CurrentFrequency { get; set; }
    /// <summary>
    /// Gets or sets the last used frequency.
    /// </summary>
    /// <value>The last used frequency.</value>
    byte LastUsedFrequency { get; set; }
    /// <summary>
    /// Gets or sets the force frequency.
    /// </summary>
    /// <value>The force frequency.</value>
    string ForceFrequency { get; set; }
    /// <summary>
    /// Gets or sets the force port.
    /// </summary>
    /// <value>The force port.</value>
    string ForcePort { get; set; }
    /// <summary>
    /// Gets or sets the storage path.
    /// </summary>
    /// <value>The storage path.</value>
    string StoragePath { get; set; }
    #endregion

    /// <summary>
    /// Switches the busy state in one call. IsBusy and BusyMessage also have public setters, so
    /// callers can change them directly as well.
    /// </summary>
    void SetBusy(bool isBusy);
    /// <summary>
    /// Initializes the commands.
    /// </summary>
    /// <param name="dataSourceService">The connection service.</param>
    void InitializeCommands(IDataSourceService dataSourceService);
  }
}
