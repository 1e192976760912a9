/*
 * Holds four view switches and thirteen grid Column objects behind properties whose setters each
 * raise a change notification, so a bound view follows every assignment. FillFrom takes another
 * settings object's values through those same setters, building fresh Column objects instead of
 * sharing the source's.
 */
using Utils.UI;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
/// <summary>
/// Trace view settings saved inside UIStatusObject: view switches and the grid's columns.
/// </summary>
public class TraceSettings : EntityBase, ITraceSettingsModel
{
    /// <summary>
    /// Grid lines and the all-API-types switch start off; network load display and colouring start
    /// on.
    /// </summary>
    private bool _isShowGridLines;
    private bool _isAllApiTypes;
    private bool _isDisplayNetworkLoad = true;
    private bool _isColorize = true;
    /// <summary>
    /// These are the defaults of a new object only; Date and Hex Data are the two columns built
    /// with false as the second argument.
    /// </summary>
    private Column _lineColumn = new Column("Line", true, 50);
    private Column _dateColumn = new Column("Date", false, 80);
    private Column _timeColumn = new Column("Time", true, 90);
    private Column _speedColumn = new Column("Speed", true, 50);
    private Column _rssiColumn = new Column("RSSI", true, 40);
    private Column _chColumn = new Column("Ch", true, 30);
    private Column _deltaColumn = new Column("Delta", true, 60);
    private Column _srcColumn = new Column("Src", true, 40);
    private Column _dstColumn = new Column("Dst", true, 40);
    private Column _homeColumn = new Column("Home", true, 70);
    private Column _dataColumn = new Column("Data", true, 200);
    private Column _applicationColumn = new Column("Application", true, 300);
    private Column _hexDataColumn = new Column("Hex Data", false, 300);

    /// <summary>
    /// Like every setter here, it notifies even when the value is unchanged, so each assignment
    /// reaches listeners.
    /// </summary>
    public bool IsShowGridLines
    {
        get { return _isShowGridLines; }
        set
        {
            _isShowGridLines = value;
            Notify("IsShowGridLines");
        }
    }

    public bool IsAllApiTypes
    {
        get { return _isAllApiTypes; }
        set
        {
            _isAllApiTypes = value;
            Notify("IsAllApiTypes");
        }
    }

    public bool IsDisplayNetworkLoad
    {
        get { return _isDisplayNetworkLoad; }
        set
        {
            _isDisplayNetworkLoad = value;
            Notify("IsDisplayNetworkLoad");
        }
    }

    public bool IsColorize
    {
        get { return _isColorize; }
        set
        {
            _isColorize = value;
            Notify("IsColorize");
        }
    }

    /// <summary>
    /// A Column setter replaces the whole reference and notifies; changing a member inside the
    /// current Column is not announced by this class.
    /// </summary>
    public Column LineColumn
    {
        get { return _lineColumn; }
        set
        {
            _lineColumn = value;
            Notify("LineColumn");
        }
    }

    public Column DateColumn
    {
        get { return _dateColumn; }
        set
        {
            _dateColumn = value;
            Notify("DateColumn");
        }
    }

    public Column TimeColumn
    {
        get { return _timeColumn; }
        set
        {
            _timeColumn = value;
            Notify("TimeColumn");
        }
    }

    public Column SpeedColumn
    {
        get { return _speedColumn; }
        set
        {
            _speedColumn = value;
            Notify("SpeedColumn");
        }
    }

    public Column RssiColumn
    {
        get { return _rssiColumn; }
        set
        {
            _rssiColumn = value;
            Notify("RssiColumn");
        }
    }

    public Column ChColumn
    {
        get { return _chColumn; }
        set
        {
            _chColumn = value;
            Notify("ChColumn");
        }
    }

    public Column DeltaColumn
    {
        get { return _deltaColumn; }
        set
        {
            _deltaColumn = value;
            Notify("DeltaColumn");
        }
    }

    public Column SrcColumn
    {
        get { return _srcColumn; }
        set
        {
            _srcColumn = value;
            Notify("SrcColumn");
        }
    }

    public Column DstColumn
    {
        get { return _dstColumn; }
        set
        {
            _dstColumn = value;
            Notify("DstColumn");
        }
    }

    public Column HomeColumn
    {
        get { return _homeColumn; }
        set
        {
            _homeColumn = value;
            Notify("HomeColumn");
        }
    }

    public Column DataColumn
    {
        get { return _dataColumn; }
        set
        {
            _dataColumn = value;
            Notify("DataColumn");
        }
    }

    public Column ApplicationColumn
    {
        get { return _applicationColumn; }
        set
        {
            _applicationColumn = value;
            Notify("ApplicationColumn");
        }
    }

    public Column HexDataColumn
    {
        get { return _hexDataColumn; }
        set
        {
            _hexDataColumn = value;
            Notify("HexDataColumn");
        }
    }

    /// <summary>
    /// Copies the values, so the two settings objects share no Column.
    /// </summary>
    public void FillFrom(ITraceSettingsModel source)
    {
        // Every line goes through a property setter, so one FillFrom call raises seventeen
        // notifications, one per property.
        IsShowGridLines = source.IsShowGridLines;
        IsAllApiTypes = source.IsAllApiTypes;
        IsDisplayNetworkLoad = source.IsDisplayNetworkLoad;
        IsColorize = source.IsColorize;
        // The source and each of its columns must be non-null, because CopyColumn reads their
        // members without a check.
        LineColumn = CopyColumn(source.LineColumn);
        DateColumn = CopyColumn(source.DateColumn);
        TimeColumn = CopyColumn(source.TimeColumn);
        SpeedColumn = CopyColumn(source.SpeedColumn);
        RssiColumn = CopyColumn(source.RssiColumn);
        ChColumn = CopyColumn(source.ChColumn);
        DeltaColumn = CopyColumn(source.DeltaColumn);
        SrcColumn = CopyColumn(source.SrcColumn);
        DstColumn = CopyColumn(source.DstColumn);
        HomeColumn = CopyColumn(source.HomeColumn);
        DataColumn = CopyColumn(source.DataColumn);
        ApplicationColumn = CopyColumn(source.ApplicationColumn);
        HexDataColumn = CopyColumn(source.HexDataColumn);
    }

    private static Column CopyColumn(Column column)
    {
        // Only Caption, IsVisible and Width are carried over into the new Column.
        return new Column { Caption = column.Caption, IsVisible = column.IsVisible, Width = column.Width };
    }
}
}
