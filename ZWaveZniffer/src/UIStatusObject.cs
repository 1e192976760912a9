/*
 * Stores the zniffer UI's window layout, last-used connection choices, and nested view, trace,
 * filter and capture settings as a property-notifying entity. Under XmlSerializer, every public
 * read-write property here would be written except ContentScaleFont, which carries XmlIgnore. Each
 * setter raises a change notification without comparing the old and new values.
 */
using System.Xml.Serialization;
using Utils.UI;
using ZWave.ZnifferApplication;

namespace ZWaveZniffer
{
public class UIStatusObject : EntityBase
{
    /// <summary>
    /// Defaults for a newly constructed object are: maximized, 900 by 700, debug serial port
    /// "None", auto-scroll locked, and scale index 3.
    /// </summary>
    private bool _isMaximized = true;
    private int _width = 900;
    private int _height = 700;
    private string _lastUsedSocketAddress;
    /// <summary>
    /// Nullable so that an unset port can be told apart from port 0.
    /// </summary>
    private int? _lastUsedSocketPort;
    private string _lastUsedSerialPort;
    private string _lastUsedDebugSerialPort = "None";
    /// <summary>
    /// Held as a byte, matching the byte frequency the command line writes to the zniffer model. It
    /// is zero until a value is stored.
    /// </summary>
    private byte _lastUsedFrequency;
    private string _lastUsedKeysPath;
    private string _manuallyAddedIPAddresses;
    private bool _isLockAutoScroll = true;
    /// <summary>
    /// The nested settings objects are created with the instance, so readers get a non-null object
    /// unless null is assigned. The filter object alone starts as null.
    /// </summary>
    private FrameInfoSettings _frameInfoView = new FrameInfoSettings();
    private TraceSettings _traceViewSettings = new TraceSettings();
    private FilterObject _filterObject;
    private CaptureSettings _captureSettings = new CaptureSettings();
    private int _contentScaleIndex = 3;
    private int _contentScaleFont;

    public bool IsMaximized
    {
        get { return _isMaximized; }
        set
        {
            _isMaximized = value;
            Notify("IsMaximized");
        }
    }

    public int Width
    {
        get { return _width; }
        set
        {
            _width = value;
            Notify("Width");
        }
    }

    public int Height
    {
        get { return _height; }
        set
        {
            _height = value;
            Notify("Height");
        }
    }

    public string LastUsedSocketAddress
    {
        get { return _lastUsedSocketAddress; }
        set
        {
            _lastUsedSocketAddress = value;
            Notify("LastUsedSocketAddress");
        }
    }

    public int? LastUsedSocketPort
    {
        get { return _lastUsedSocketPort; }
        set
        {
            _lastUsedSocketPort = value;
            Notify("LastUsedSocketPort");
        }
    }

    public string LastUsedSerialPort
    {
        get { return _lastUsedSerialPort; }
        set
        {
            _lastUsedSerialPort = value;
            Notify("LastUsedSerialPort");
        }
    }

    public string LastUsedDebugSerialPort
    {
        get { return _lastUsedDebugSerialPort; }
        set
        {
            _lastUsedDebugSerialPort = value;
            Notify("LastUsedDebugSerialPort");
        }
    }

    public byte LastUsedFrequency
    {
        get { return _lastUsedFrequency; }
        set
        {
            _lastUsedFrequency = value;
            Notify("LastUsedFrequency");
        }
    }

    public string LastUsedKeysPath
    {
        get { return _lastUsedKeysPath; }
        set
        {
            _lastUsedKeysPath = value;
            Notify("LastUsedKeysPath");
        }
    }

    public string ManuallyAddedIPAddresses
    {
        get { return _manuallyAddedIPAddresses; }
        set
        {
            _manuallyAddedIPAddresses = value;
            Notify("ManuallyAddedIPAddresses");
        }
    }

    public bool IsLockAutoScroll
    {
        get { return _isLockAutoScroll; }
        set
        {
            _isLockAutoScroll = value;
            // Raised through RaisePropertyChanged rather than Notify, unlike the other setters;
            // both come from EntityBase.
            RaisePropertyChanged("IsLockAutoScroll");
        }
    }

    public FrameInfoSettings FrameInfoView
    {
        get { return _frameInfoView; }
        set
        {
            _frameInfoView = value;
            Notify("FrameInfoView");
        }
    }

    public TraceSettings TraceViewSettings
    {
        get { return _traceViewSettings; }
        set
        {
            _traceViewSettings = value;
            Notify("TraceViewSettings");
        }
    }

    public FilterObject FilterObject
    {
        get { return _filterObject; }
        set
        {
            _filterObject = value;
            Notify("FilterObject");
        }
    }

    public CaptureSettings CaptureSettings
    {
        get { return _captureSettings; }
        set
        {
            _captureSettings = value;
            Notify("CaptureSettings");
        }
    }

    public int ContentScaleIndex
    {
        get { return _contentScaleIndex; }
        set
        {
            _contentScaleIndex = value;
            Notify("ContentScaleIndex");
        }
    }

    /// <summary>
    /// Excluded from XML serialization, so a deserialized instance holds 0 here until the value is
    /// set again.
    /// </summary>
    [XmlIgnore]
    public int ContentScaleFont
    {
        get { return _contentScaleFont; }
        set
        {
            _contentScaleFont = value;
            Notify("ContentScaleFont");
        }
    }
}
}
