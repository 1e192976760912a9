using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using Utils;
using Utils.UI;

namespace ZWaveZniffer.Interfaces
{
  /// <summary>
  /// Interface IDataSourceService
  /// </summary>
  public interface IDataSourceService
  {
    /// <summary>
    /// Gets or sets the frame definition.
    /// </summary>
    /// <value>The frame definition.</value>
    ZWave.Xml.FrameHeader.FrameDefinition FrameDefinition { get; set; }
    /// <summary>
    /// Gets or sets the dataSource model.
    /// </summary>
    /// <value>The dataSource model.</value>
    IDataSourceModel DataSourceModel { get; set; }
    /// <value>The discover ip devices dialog.</value>
    IDiscoverIpDevicesModel DiscoverIpDevicesDialog { get; }
    /// <value>The select partial trace dialog.</value>
    ISelectPartialTraceModel SelectPartialTraceDialog { get; }
    /// <summary>
    /// Updates the ports.
    /// </summary>
    /// <param name="dataSources">The dataSources.</param>
    void UpdatePorts(IEnumerable<IDataSource> dataSources);
    /// <summary>
    /// Detects the ports.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    void DetectPorts(CancellationToken cancellationToken);
    /// <summary>
    /// Cancels the detect ports.
    /// </summary>
    void CancelDetectPorts();
    /// <summary>
    /// Dialog callback that takes a dialog model and its settings and returns a bool outcome. It is
    /// a settable delegate, so the UI layer decides how dialogs are shown.
    /// </summary>
    Func<object, DialogSettings, bool> ShowDialog { get; set; }
    /// <summary>
    /// Returns only a bool. No range value comes back from here, so the chosen range has to be read
    /// from elsewhere, such as SelectPartialTraceDialog.Range.
    /// </summary>
    bool SelectRange();
    /// <summary>
    /// Fills the frequencies.
    /// </summary>
    /// <param name="dataSource">The dataSource.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    void FillFrequencies(IDataSource dataSource, CancellationToken cancellationToken);
    /// <summary>
    /// Gets the udp j link data sources.
    /// </summary>
    /// <returns>IEnumerable&lt;IDataSource&gt;.</returns>
    IEnumerable<IDataSource> GetUdpJLinkDataSources();
    /// <summary>
    /// Gets the serial port data sources.
    /// </summary>
    /// <returns>IEnumerable&lt;IDataSource&gt;.</returns>
    IEnumerable<IDataSource> GetSerialPortDataSources();
    /// <summary>
    /// Gets the available data sources.
    /// </summary>
    /// <returns>IEnumerable&lt;IDataSource&gt;.</returns>
    IEnumerable<IDataSource> GetAllAvailableDataSources();
    /// <summary>
    /// Adds the IP v4 port.
    /// </summary>
    /// <param name="address">The address.</param>
    /// <param name="port">The port.</param>
    /// <returns><c>true</c> si success, <c>false</c> else.</returns>
    bool AddIPv4Port(string address, int port = 4901);
  }
}
