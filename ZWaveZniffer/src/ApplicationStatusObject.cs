/*
 * Holds bindable status values; each setter stores its value and raises a change notification
 * named after its property, with no range check and no test for an unchanged value, so every set
 * notifies.
 */
using Utils.UI;

namespace ZWaveZniffer
{
/// <summary>
/// Run-time status shown beside the trace: frame counters and rates, the selection and its hex,
/// and the auto-scroll switches.
/// </summary>
public class ApplicationStatusObject : EntityBase
{
    private int _frameCount;
    private int _framesDensity;
    private int _bytesDensity;
    /// <summary>
    /// Both auto-scroll switches start on; lock auto-select starts off.
    /// </summary>
    private bool _isAutoScroll = true;
    private bool _isLockAutoScroll = true;
    private bool _isLockAutoSelect;
    private string _selectedInfo;
    private string _textHex;

    /// <summary>
    /// Nothing here computes or limits the counters; callers set them as whole values.
    /// </summary>
    public int FrameCount
    {
        get { return _frameCount; }
        set
        {
            _frameCount = value;
            // The notified name must match the property name exactly, or bound views are not
            // refreshed; the same holds for each setter below.
            Notify("FrameCount");
        }
    }

    public int FramesDensity
    {
        get { return _framesDensity; }
        set
        {
            _framesDensity = value;
            Notify("FramesDensity");
        }
    }

    public int BytesDensity
    {
        get { return _bytesDensity; }
        set
        {
            _bytesDensity = value;
            Notify("BytesDensity");
        }
    }

    public bool IsAutoScroll
    {
        get { return _isAutoScroll; }
        set
        {
            _isAutoScroll = value;
            Notify("IsAutoScroll");
        }
    }

    public bool IsLockAutoScroll
    {
        get { return _isLockAutoScroll; }
        set
        {
            _isLockAutoScroll = value;
            Notify("IsLockAutoScroll");
        }
    }

    public bool IsLockAutoSelect
    {
        get { return _isLockAutoSelect; }
        set
        {
            _isLockAutoSelect = value;
            Notify("IsLockAutoSelect");
        }
    }

    public string SelectedInfo
    {
        get { return _selectedInfo; }
        set
        {
            _selectedInfo = value;
            Notify("SelectedInfo");
        }
    }

    public string TextHex
    {
        get { return _textHex; }
        set
        {
            _textHex = value;
            Notify("TextHex");
        }
    }
}
}
