using Utils;
using Utils.UI.Bind;
using ZWave.Xml.FrameHeader;
using ZWaveZniffer.Colors;
using ZWave.Xml.Application;

namespace ZWaveZniffer.Interfaces
{
  /// <summary>
  /// Registry of capture services keyed by string. Create adds one, Get and Exists look one up, and
  /// DisposeAndRemove disposes one and drops it, since IZnifferService is IDisposable.
  /// </summary>
  public interface IZnifferContainer
  {
    /// <summary>
    /// Shared UI status object.
    /// </summary>
    UIStatusObject UISO { get; set; }
    /// <summary>
    /// Gets the data source service.
    /// </summary>
    /// <value>The data source service.</value>
    IDataSourceService DataSourceService { get; }
    /// <summary>
    /// Gets or sets a value indicating whether this instance has any.
    /// </summary>
    /// <returns><c>true</c> if this instance has any; otherwise, <c>false</c>.</returns>
    bool Any();
    /// <summary>
    /// Creates the specified key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="dataSource">The dataSource.</param>
    /// <returns>IZnifferService.</returns>
    IZnifferService Create(string key, IDataSource dataSource);
    /// <summary>
    /// Creates the specified key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="dataSource">The dataSource.</param>
    /// <param name="debugDataSource">The debug dataSource.</param>
    /// <returns>IZnifferService.</returns>
    IZnifferService Create(string key, IDataSource dataSource, IDataSource debugDataSource);
    /// <summary>
    /// Destroys the specified key.
    /// </summary>
    /// <param name="key">The key.</param>
    void DisposeAndRemove(string key);
    /// <summary>
    /// Gets the specified key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns>IZnifferService.</returns>
    IZnifferService Get(string key);
    /// <summary>
    /// Determines whether the specified key exists.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns><c>true</c> if the specified key exists; otherwise, <c>false</c>.</returns>
    bool Exists(string key);
    /// <summary>
    /// Gets the keys.
    /// </summary>
    /// <returns>System.String[].</returns>
    string[] GetKeys();
    void Clear();
    CommandBase StartCommand { get; }
    /// <summary>
    /// Getter only, so the active model is chosen inside the container.
    /// </summary>
    IZnifferModel ActiveZnifferModel { get; }
    ICaptureSettingsModel CaptureSettingsDialog { get; }
    /// <summary>
    /// These two fill the shared definitions exposed by ZWaveDefinition and FrameDefinition.
    /// </summary>
    void InitializeZWaveDefinition();
    void InitializeFrameDefinition();
    ColorSettings ColorSettings { get; set; }
    FrameDefinition FrameDefinition { get; set; }
    ZWaveDefinition ZWaveDefinition { get; set; }
  }
}
