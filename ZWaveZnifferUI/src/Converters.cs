/*
 * Validation rules and value converters for a WPF trace grid and its settings fields. The
 * validation rules check typed text: numbers within a range, an output path whose name prefix is
 * unused, and an IPv4 address with an optional port. Simple converters turn byte sequences into
 * hex or bit-number lists, stored widths into DataGridLength, and string or int matches into
 * sizes, visibility or a checked state. Each CellConverter subclass takes an IntRef per row,
 * resolves it through the InnerZnifferFrames collection it holds as a dependency property, and
 * derives a highlight flag, brushes, underline, speed label or column text from the DataItem.
 * BrushRes caches frozen brushes by color string so the brush converters reuse them.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Utils;
using ZWave;
using ZWave.Enums;
using ZWave.Xml.Application;
using ZWave.ZnifferApplication;
using ZWaveZniffer;
using ZWaveZniffer.Colors;
using Brushes = System.Windows.Media.Brushes;

namespace ZWaveZnifferUI;

/// <summary>
/// Accepts an integer within MinValue..MaxValue, where NoValue is exempt from both bounds and a
/// MaxValue of zero or less turns off the upper bound. Example with MinValue 1, MaxValue 0 and
/// NoValue -1: "-1" passes, "0" fails the lower bound, and "500" passes.
/// </summary>
public class NumberValidationRule : ValidationRule
{
    public int MinValue { get; set; }
    public int MaxValue { get; set; }
    /// <summary>
    /// A value equal to this skips the range checks, so a sentinel such as -1 can mean "not set"
    /// even when it lies below MinValue.
    /// </summary>
    public int NoValue { get; set; }

    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        int intVal;
        try
        {
            // A null value becomes "", which int.Parse rejects. A non-string value fails the cast.
            // Both exceptions land in the catch below and give "Not a valid number.".
            intVal = int.Parse((string)(value ?? ""));
        }
        catch (Exception)
        {
            return new ValidationResult(false, "Not a valid number.");
        }

        // Int32.MinValue is refused before the range checks, even if NoValue or MinValue would
        // allow it.
        if (intVal == Int32.MinValue) return new ValidationResult(false, "Not a valid number.");
        if (intVal != NoValue && intVal < MinValue)
            return new ValidationResult(false, "Value must be greater than or equal to " + MinValue);
        // The MaxValue > 0 test makes a zero MaxValue mean "no upper limit" rather than "only
        // values up to 0".
        if (intVal != NoValue && MaxValue > 0 && intVal > MaxValue)
            return new ValidationResult(false, "Value must be less than or equal to " + MaxValue);
        return ValidationResult.ValidResult;
    }
}

/// <summary>
/// Checks a path typed for new output files. The directory must exist, the name must be non-empty,
/// and no file already in that directory may start with the name without its extension plus "_".
/// Example: "logs\trace.zlf" is refused when "logs\trace_1.zlf" exists.
/// </summary>
public class PathValidationRule : ValidationRule
{
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        try
        {
            var sPath = value as string;
            // For a null path or a root, GetDirectoryName gives null. Directory.Exists(null) is
            // false, so such input ends at "Directory not found" rather than at the character
            // checks.
            var fileDir = Path.GetDirectoryName(sPath);
            var fileName = Path.GetFileName(sPath);

            // Characters are checked one at a time so the message can name the first offending
            // symbol, directory part first, then file name.
            foreach (var invalidChar in Path.GetInvalidPathChars())
                if (fileDir != null && fileDir.Contains(invalidChar))
                    return new ValidationResult(false, "Symbol '" + invalidChar + "' is not allowed in the directory name");
            foreach (var invalidChar in Path.GetInvalidFileNameChars())
                if (fileName != null && fileName.Contains(invalidChar))
                    return new ValidationResult(false, "Symbol '" + invalidChar + "' is not allowed in the file name");

            if (!Directory.Exists(fileDir)) return new ValidationResult(false, "Directory not found");
            if (string.IsNullOrEmpty(fileName))
                return new ValidationResult(false, "File name can not be empty");
            // The prefix includes the underscore, so "trace.zlf" blocks "trace_2.zlf" but not
            // "trace.zlf" itself or "tracer.zlf".
            var startWith = Path.GetFileNameWithoutExtension(fileName) + "_";
            foreach (var file in Directory.GetFiles(fileDir))
            {
                var sfile = Path.GetFileName(file);
                // StartsWith(string) is case-sensitive, so an existing "Trace_1" does not block
                // the name "trace".
                if (sfile != null && sfile.StartsWith(startWith))
                    return new ValidationResult(false, "File with such prefix already exists: " + sfile);
            }

            return ValidationResult.ValidResult;
        }
        catch (Exception)
        {
            // Any exception from the path or directory calls above, such as an ill-formed path or
            // an unreadable directory, is reported as an invalid path.
            return new ValidationResult(false, "Not a valid path.");
        }
    }
}

/// <summary>
///     An IPv4 address with an optional port, e.g. "192.168.0.10" or "192.168.0.10:4905".
/// </summary>
public class IPAddressOptionalPortValidationRule : ValidationRule
{
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        var parts = ((value as string) ?? "").Trim().Split(':');
        if (parts.Length > 2 || !Tools.TryParseIPv4(parts[0], out _))
            return new ValidationResult(false, "Not a valid IPv4 address.");
        if (parts.Length == 2 && (!int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out var port) || port < 1 || port > 65535))
            return new ValidationResult(false, "Port must be a number from 1 to 65535.");
        return ValidationResult.ValidResult;
    }
}

/// <summary>
///     A stored column width to a DataGridLength and back. Zero or less sizes the column
///     automatically. While IsEnabled is false, widths set by the grid are not written back, so
///     auto-sizing leaves the stored widths alone until the measured widths are applied.
/// </summary>
public class IntToDataGridLengthConverter : IValueConverter
{
    public static bool IsEnabled { get; set; } = true;

    /// <summary>
    /// A null or non-positive stored width gives Auto. Example: 0 gives Auto, and 120 gives a fixed
    /// 120-pixel column.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var width = value == null ? 0 : System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
        return width > 0 ? new DataGridLength(width) : DataGridLength.Auto;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Only absolute lengths are written back. Auto or star widths, and any change made while
        // IsEnabled is false, return Binding.DoNothing and keep the source value.
        if (IsEnabled && value is DataGridLength length && length.IsAbsolute)
            return System.Convert.ChangeType(length.Value, targetType, CultureInfo.InvariantCulture);
        return Binding.DoNothing;
    }
}

/// <summary>
///     Class BitMaskConverter.
/// </summary>
/// <seealso cref="IValueConverter" />
public class BitMaskConverter : IValueConverter
{
    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Lists the 1-based numbers of the set bits, starting at bit 0 of the first byte. Example:
        // {0x05, 0x80} gives "1, 3, 16", because byte 0 has bits 0 and 2 set and byte 1 has bit 7
        // set, which is 8 + 7 + 1.
        byte[] b = null;

        if (value is List<byte> list)
            b = list.ToArray();
        else if (value is byte[] bytes)
            b = bytes;
        else if (value is Binary binary) b = binary.ToArray();

        // An empty array shows "[Empty]". A null value, or any type other than List<byte>, byte[]
        // or Binary, leaves b null and shows "NULL".
        if (b == null || b.Length == 0)
        {
            if (b != null && b.Length == 0) return "[Empty]";
            return "NULL";
        }

        try
        {
            var sb = new StringBuilder();
            var first = true;
            var j = 0;
            for (var i = 0; i < b.Length; i++)
                for (j = 0; j < 8; j++)
                    if (((b[i] >> j) & 0x1) > 0)
                    {
                        if (!first) sb.Append(", ");
                        // Bit j of byte i is number i * 8 + j + 1, which makes the list 1-based
                        // and continuous across bytes.
                        sb.Append(i * 8 + j + 1);
                        first = false;
                    }

            return sb.ToString();
        }
        catch (Exception ex)
        {
            // The message is handed to _EXLOG and the cell shows an empty string instead of
            // failing the binding.
            ex.Message._EXLOG();
            return "";
        }
    }

    /// <inheritdoc />
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

/// <summary>
/// Shows byte data as hex text through GetHex and parses edited text back with GetBytes. A null or
/// empty input shows as an empty string.
/// </summary>
public class BytesConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        byte[] b = null;
        if (value is List<byte> list)
            b = list.ToArray();
        else if (value is byte[] bytes)
            b = bytes;
        else if (value is Binary binary) b = binary.ToArray();

        if (b == null || b.Length == 0) return "";

        try
        {
            return b.GetHex();
        }
        catch (Exception ex)
        {
            ex.Message._EXLOG();
            return "";
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        byte[] b = null;
        // A value that is not a string returns null to the source.
        if (value is string str) b = str.GetBytes();

        return b;
    }
}

/// <summary>
/// Returns Auto when the value appears in the parameter list, split on ',' or ';', and a zero
/// GridLength otherwise. A non-string value or parameter keeps Auto. Example: parameter "A,B;C"
/// with value "B" gives Auto, and with "D" gives 0. Items are not trimmed, so "A, B" holds " B"
/// rather than "B".
/// </summary>
public class ContainsConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var result = GridLength.Auto;
        if (value is string svalue && parameter is string sparameter &&
            !sparameter.Split(',', ';').Contains(svalue))
            result = new GridLength(0);

        return result;
    }

    public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException("ConvertBack");
    }
}

/// <summary>
/// Uses the same list test as ContainsConverter, but a missing value yields Collapsed instead of a
/// zero size, and a non-string value or parameter stays Visible.
/// </summary>
public class VisibilityContainsConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var result = Visibility.Visible;
        if (value is string svalue && parameter is string sparameter &&
            !sparameter.Split(',', ';').Contains(svalue))
            result = Visibility.Collapsed;

        return result;
    }

    public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException("ConvertBack");
    }
}

/// <summary>
/// Links an int source to a set of toggle controls, where each control's parameter holds the number
/// it stands for. A parameter that is not numeric text makes int.Parse throw, and nothing here
/// catches it.
/// </summary>
internal class EnumCheckedConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var result = false;
        if (value is int intValue && parameter is string)
        {
            // Example: with source 2, the control with parameter "2" is checked and those with "1"
            // or "3" are not.
            result = intValue == int.Parse((string)parameter);
        }

        return result;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var result = 0;
        // Only a checked control yields its own number. A false or null value yields 0.
        if (value is true && parameter is string) result = int.Parse((string)parameter);

        return result;
    }
}

/// <summary>
/// Caches one frozen SolidColorBrush per color string, so grid rows reuse it rather than building a
/// brush per cell. Frozen brushes cannot be changed and can be shared freely.
/// </summary>
internal static class BrushRes
{
    private static readonly Dictionary<string, Brush> Brushes = new();

    public static Brush GetBrush(FrameColor itemFrameColor)
    {
        Brush brush;
        if (!Brushes.ContainsKey(itemFrameColor.Color))
        {
            var parsedColor = System.Windows.Media.ColorConverter.ConvertFromString(itemFrameColor.Color);
            // A result that is not a Color falls back to white. That white brush is cached under
            // the same string too.
            if (parsedColor is Color color)
                brush = new SolidColorBrush(color);
            else
                brush = new SolidColorBrush(Colors.White);
            brush.Freeze();
            Brushes.Add(itemFrameColor.Color, brush);
        }
        else
        {
            brush = Brushes[itemFrameColor.Color];
        }

        return brush;
    }
}

/// <summary>
/// Common base of the grid cell converters. It holds the frame collection that each one uses to
/// turn a row's IntRef into its DataItem. Deriving from Freezable gives the converters dependency
/// properties that can be set from XAML.
/// </summary>
public abstract class CellConverter : Freezable
{
    public static readonly DependencyProperty InnerZnifferFramesProperty =
        DependencyProperty.Register("InnerZnifferFrames", typeof(DataItemsCollection), typeof(CellConverter));

    public DataItemsCollection InnerZnifferFrames
    {
        get => (DataItemsCollection)GetValue(InnerZnifferFramesProperty);
        set => SetValue(InnerZnifferFramesProperty, value);
    }
}

public class HighlightConverter : CellConverter, IValueConverter
{
    public static readonly DependencyProperty HighlightModelProperty =
        DependencyProperty.Register("HighlightModel", typeof(HighlightModel), typeof(HighlightConverter));

    public HighlightModel HighlightModel
    {
        get => (HighlightModel)GetValue(HighlightModelProperty);
        set => SetValue(HighlightModelProperty, value);
    }

    /// <summary>
    /// Enabled criteria are combined with AND, in stages. Each stage runs only if no criterion was
    /// enabled yet or the last stage matched, and it clears result before testing.
    /// Source/destination comes first, then command class, span and sequence number. The
    /// line-number and item-index checks then OR into the outcome. When no criterion is set at all,
    /// result stays false.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var result = false;
        if (value is IntRef refValue)
        {
            var dataItemsCollection = InnerZnifferFrames;
            var highlightModel = HighlightModel;

            // Unlike the other cell converters, this reads InnerZnifferFrames and HighlightModel
            // without a null check, so both must be set before rows are converted.
            var item = dataItemsCollection.GetItem(refValue);
            if (item != null)
            {
                var enable = false;
                // check source and destination
                if (highlightModel.HasSourceId && highlightModel.HasDestinationId)
                {
                    enable = true;
                    // In pair mode the frame's source and destination must each be one of the two
                    // ids, in either order. With ids 2 and 5, frames 2→5 and 5→2 match, and so do
                    // 2→2 and 5→5.
                    if (highlightModel.HasSourceDestinationId) // only one from a pair
                        result = IsHome(item, highlightModel.HomeId) &&
                                 (IsSource(item, highlightModel.SourceId) ||
                                  IsSource(item, highlightModel.DestinationId)) &&
                                 (IsDestination(item, highlightModel.SourceId) ||
                                  IsDestination(item, highlightModel.DestinationId));
                    else
                        result = IsHome(item, highlightModel.HomeId) &&
                                 IsSource(item, highlightModel.SourceId) &&
                                 IsDestination(item, highlightModel.DestinationId);
                }
                else if (highlightModel.HasSourceId)
                {
                    enable = true;
                    result = IsHome(item, highlightModel.HomeId) && IsSource(item, highlightModel.SourceId);
                }
                else if (highlightModel.HasDestinationId)
                {
                    enable = true;
                    result = IsHome(item, highlightModel.HomeId) &&
                             IsDestination(item, highlightModel.DestinationId);
                }

                // check command class
                if (result || !enable)
                    if (highlightModel.HasCmdClassId)
                    {
                        enable = true;
                        result = false;
                        byte[] payload = null;
                        var cmdIdStart = 0;
                        var add = 0;
                        // The three command-class API types test their last carried payload, with
                        // the command class at index 0 and the command at index 1. Any other API
                        // type except ZwaveKeep leaves payload null, so result stays false.
                        if (item.ApiType == ApiTypes.ApplicationCommand ||
                            item.ApiType == ApiTypes.SendData || item.ApiType == ApiTypes.SendDataBridge)
                        {
                            if (item.CarryPayload != null && item.CarryPayload.Count > 0)
                                payload = item.CarryPayload.Last();
                        }
                        else if (item.ApiType == ApiTypes.ZwaveKeep)
                        {
                            payload = item.Payload;
                            if (payload != null && payload.Length > 1)
                            {
                                // For ZwaveKeep the layout depends on payload[1]. When it is
                                // non-zero, the class is at index 3 and the command at index 2
                                // (add + 1). When it is zero, the class is at index 4 and the
                                // command at index 3.
                                if (payload[1] > 0)
                                {
                                    cmdIdStart = 3;
                                    add = 1;
                                }
                                else
                                {
                                    cmdIdStart = 4;
                                    add = 2;
                                }
                            }
                        }

                        if (payload != null)
                        {
                            // If a command id is set but the payload is too short to hold it, the
                            // else branch still matches on the command class alone, provided the
                            // class index is in range.
                            if (highlightModel.HasCmdId && payload.Length > cmdIdStart && payload.Length > add + 1)
                                result = payload[cmdIdStart] == highlightModel.CmdClassId &&
                                         payload[add + 1] == highlightModel.CmdId;
                            else if (payload != null && payload.Length > cmdIdStart)
                                result = payload[cmdIdStart] == highlightModel.CmdClassId;
                        }
                    }

                // check span
                if (result || !enable)
                    if (highlightModel.HasSpanThreadId)
                    {
                        enable = true;
                        result = false;
                        if (item.Span != null) result = ((SpanRecord)item.Span).SyncId == highlightModel.SpanThreadId;
                    }

                // check sequence number
                if (result || !enable)
                    if (highlightModel.HasSequenceNumber)
                    {
                        enable = true;
                        result = false;
                        // A negative sequence number on the item never matches, even when the
                        // model's SequenceNumber is also negative.
                        if (item.SequenceNumber >= 0)
                            result = item.SequenceNumber == highlightModel.SequenceNumber;
                    }

                // check by line number
                if (!result && highlightModel.HasLineNo && highlightModel.LineNo != null)
                    result = highlightModel.LineNo.Contains(item.LineNo);
                // check by item index value
                if (!result && highlightModel.HasItemIndex && highlightModel.ItemIndex >= 0)
                    result = refValue.Value == highlightModel.ItemIndex;
            }
        }

        return result;
    }

    /// <summary>
    /// Two null home ids count as equal. Otherwise both must be exactly 4 bytes and equal byte by
    /// byte. So with no home id in the model, only frames without one pass.
    /// </summary>
    private static bool IsHome(DataItem frame, IList<byte> value)
    {
        return (frame.HomeId == null && value == null) || (frame.HomeId != null && value != null &&
            frame.HomeId.Length == 4 &&
            value.Count == 4 && frame.HomeId[0] == value[0] && frame.HomeId[1] == value[1] &&
            frame.HomeId[2] == value[2] && frame.HomeId[3] == value[3]);
    }

    private static bool IsSource(DataItem frame, int value)
    {
        return frame.Source == value;
    }

    private static bool IsDestination(DataItem frame, int value)
    {
        // A frame with a null or empty Destinations array never matches a destination, whatever
        // Destination holds.
        return frame.Destinations != null && frame.Destinations.Length != 0 && frame.Destination == value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    /// <inheritdoc />
    protected override Freezable CreateInstanceCore()
    {
        // Freezable requires each subclass to create a fresh instance of its own type for cloning.
        return new HighlightConverter();
    }
}

public class BackgroundCellConverter : CellConverter, IValueConverter
{
    public static readonly DependencyProperty ColorSettingsProperty =
        DependencyProperty.Register("ColorSettings", typeof(ColorSettings), typeof(BackgroundCellConverter));

    public ColorSettings ColorSettings
    {
        get => (ColorSettings)GetValue(ColorSettingsProperty);
        set => SetValue(ColorSettingsProperty, value);
    }

    /// <summary>
    /// Returns null, leaving the grid's own background, when the IntRef does not resolve, when
    /// ColorSettings is unset, or when no color rule matches a command-class frame.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        Brush brush = null;

        if (value != null && value is IntRef refValue)
        {
            var item = InnerZnifferFrames?.GetItem(refValue);
            if (item != null && ColorSettings != null)
                switch (item.ApiType)
                {
                    case ApiTypes.Other:
                        brush = Brushes.WhiteSmoke;
                        break;
                    case ApiTypes.ApplicationCommand:
                    case ApiTypes.SendData:
                    case ApiTypes.SendDataBridge:
                        // Rules are tried in list order and the first match wins. Each criterion
                        // whose Specified flag is false, or an empty HeaderCodes list, acts as a
                        // wildcard. Example: a rule with only Speed = 1 and CrcOk = false
                        // specified colors 40K frames whose CRC failed. The wake-up check compares
                        // IsWakeUpBeam with WakeupCounter > 0.
                        foreach (var itemFrameColor in ColorSettings.FrameBackColors)
                            if (!itemFrameColor.SpeedSpecified || itemFrameColor.Speed == item.Speed)
                                if (!itemFrameColor.CrcOkSpecified || itemFrameColor.CrcOk == item.IsCrcOk)
                                    if (itemFrameColor.HeaderCodes == null || itemFrameColor.HeaderCodes.Count <= 0 ||
                                        itemFrameColor.HeaderCodes.Contains(item.HeaderType))
                                        if (!itemFrameColor.IsWakeUpBeamSpecified ||
                                            itemFrameColor.IsWakeUpBeam == item.WakeupCounter > 0)
                                        {
                                            brush = BrushRes.GetBrush(itemFrameColor);
                                            break;
                                        }

                        break;

                    case ApiTypes.ZwaveKeep:
                        // A ZwaveKeep item with header H_OTHER and a data buffer is marked light
                        // yellow. All other ZwaveKeep items are white.
                        if (item.HeaderType == HeaderStore.H_OTHER && item.DataBuffer != null)
                            brush = Brushes.LightYellow;
                        else
                            brush = Brushes.White;
                        break;
                    default:
                        // Any API type without its own case gets Honeydew.
                        brush = Brushes.Honeydew;
                        break;
                }
        }

        return brush;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    /// <inheritdoc />
    protected override Freezable CreateInstanceCore()
    {
        return new BackgroundCellConverter();
    }
}

public class ForegroundCellConverter : CellConverter, IValueConverter
{
    public static readonly DependencyProperty ColorSettingsProperty =
        DependencyProperty.Register("ColorSettings", typeof(ColorSettings), typeof(ForegroundCellConverter));

    public ColorSettings ColorSettings
    {
        get => (ColorSettings)GetValue(ColorSettingsProperty);
        set => SetValue(ColorSettingsProperty, value);
    }

    /// <summary>
    /// Starts from Black, so a frame that matches no foreground rule, or a row whose IntRef does
    /// not resolve, still draws black text.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        Brush brush = Brushes.Black;
        if (value != null && value is IntRef refValue)
        {
            var item = InnerZnifferFrames?.GetItem(refValue);
            if (item != null)
                switch (item.ApiType)
                {
                    case ApiTypes.Other:
                        brush = Brushes.Black;
                        break;
                    case ApiTypes.ApplicationCommand:
                    case ApiTypes.SendData:
                    case ApiTypes.SendDataBridge:
                        // DarkBlue is used only when no foreground rule list exists. An existing
                        // list with no matching rule leaves the text black.
                        if (ColorSettings?.FrameForeColors != null)
                        {
                            foreach (var itemFrameColor in ColorSettings.FrameForeColors)
                                if (!itemFrameColor.SpeedSpecified || itemFrameColor.Speed == item.Speed)
                                    if (!itemFrameColor.CrcOkSpecified || itemFrameColor.CrcOk == item.IsCrcOk)
                                        if (itemFrameColor.HeaderCodes == null ||
                                            itemFrameColor.HeaderCodes.Count <= 0 ||
                                            itemFrameColor.HeaderCodes.Contains(item.HeaderType))
                                            if (!itemFrameColor.IsWakeUpBeamSpecified ||
                                                itemFrameColor.IsWakeUpBeam == item.WakeupCounter > 0)
                                            {
                                                brush = BrushRes.GetBrush(itemFrameColor);
                                                break;
                                            }
                        }
                        else
                            brush = Brushes.DarkBlue;
                        break;
                    case ApiTypes.ZwaveKeep:
                        // H_OTHER items are maroon and H_OTHER_CRC_FALSE items red. Every other
                        // ZwaveKeep header stays black.
                        if (item.HeaderType == HeaderStore.H_OTHER) brush = Brushes.Maroon;
                        else if (item.HeaderType == HeaderStore.H_OTHER_CRC_FALSE) brush = Brushes.Red;
                        else brush = Brushes.Black;
                        break;
                    default:
                        brush = Brushes.DimGray;
                        break;
                }
        }

        return brush;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    /// <inheritdoc />
    protected override Freezable CreateInstanceCore()
    {
        return new ForegroundCellConverter();
    }
}

public class TextDecorationsCellConverter : CellConverter, IValueConverter
{
    public static readonly DependencyProperty ColorSettingsProperty =
        DependencyProperty.Register("ColorSettings", typeof(ColorSettings), typeof(TextDecorationsCellConverter));

    /// <summary>
    /// Both decorations are built once per converter and their pens are frozen, so every cell
    /// shares the same instances.
    /// </summary>
    private readonly TextDecorationCollection _doubleLine;

    private readonly TextDecorationCollection _singleLine;

    public TextDecorationsCellConverter()
    {
        var tdSl = new TextDecoration();
        tdSl.Location = TextDecorationLocation.Underline;
        tdSl.Pen = new Pen();
        tdSl.Pen.Brush = Brushes.DimGray;
        tdSl.Pen.Thickness = 1;
        tdSl.PenThicknessUnit = TextDecorationUnit.FontRecommended;
        tdSl.Pen.DashCap = PenLineCap.Flat;
        // Dash lengths scale with pen thickness: 1 unit drawn, then 3 units of gap, which gives a
        // dotted underline.
        tdSl.Pen.DashStyle = new DashStyle(new double[] { 1, 3 }, 0);
        tdSl.Pen.DashStyle.Freeze();
        tdSl.Pen.Freeze();
        _singleLine = new TextDecorationCollection();
        _singleLine.Add(tdSl);

        var tdDl = new TextDecoration();
        tdDl.Location = TextDecorationLocation.Underline;
        tdDl.Pen = new Pen();
        tdDl.Pen.Brush = Brushes.DimGray;
        // Despite the field's name, this is one solid underline of thickness 2, not two lines.
        tdDl.Pen.Thickness = 2;
        tdDl.PenThicknessUnit = TextDecorationUnit.FontRecommended;
        tdDl.Pen.DashStyle = DashStyles.Solid;
        tdDl.Pen.DashStyle.Freeze();
        tdDl.Pen.Freeze();
        _doubleLine = new TextDecorationCollection();
        _doubleLine.Add(tdDl);
    }

    public ColorSettings ColorSettings
    {
        get => (ColorSettings)GetValue(ColorSettingsProperty);
        set => SetValue(ColorSettingsProperty, value);
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        TextDecorationCollection td = null;
        if (value != null && value is IntRef refValue)
        {
            var item = InnerZnifferFrames?.GetItem(refValue);
            if (item != null)
                switch (item.ApiType)
                {
                    case ApiTypes.ApplicationCommand:
                    case ApiTypes.SendData:
                    case ApiTypes.SendDataBridge:
                        // A broadcast is underlined solid, a singlecast dotted.
                        if (!HeaderStore.GetIsBroadcast(item.HeaderType))
                        {
                            if (HeaderStore.GetIsSinglecast(item.HeaderType))
                                td = _singleLine;
                        }
                        else
                            td = _doubleLine;

                        break;
                }
        }

        return td;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    /// <inheritdoc />
    protected override Freezable CreateInstanceCore()
    {
        return new TextDecorationsCellConverter();
    }
}

public class SpeedCellConverter : CellConverter, IValueConverter
{
    /// <summary>
    /// Maps speed codes 0 to 3 to "9.6K", "40K", "100K" and "100K LR" for command-class frames
    /// only. Any other code or API type gives null, so the cell is empty.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        string result = null;

        if (value != null && value is IntRef refValue)
        {
            var item = InnerZnifferFrames?.GetItem(refValue);
            if (item != null)
                if (item.ApiType == ApiTypes.ApplicationCommand || item.ApiType == ApiTypes.SendData ||
                    item.ApiType == ApiTypes.SendDataBridge)
                    switch (item.Speed)
                    {
                        case 0:
                            result = "9.6K";
                            break;
                        case 1:
                            result = "40K";
                            break;
                        case 2:
                            result = "100K";
                            break;
                        case 3:
                            result = "100K LR";
                            break;
                    }
        }

        return result;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    /// <inheritdoc />
    protected override Freezable CreateInstanceCore()
    {
        return new SpeedCellConverter();
    }
}

/// <summary>
///     The text of the trace column named by the parameter for the frame an IntRef points at. The
///     radio columns are left empty for other API types; Application names the command classes of
///     the last payload as the frame details decode them, from the definitions.
/// </summary>
public class TextCellConverter : CellConverter, IValueConverter
{
    public static readonly DependencyProperty ZWaveDefinitionProperty =
        DependencyProperty.Register("ZWaveDefinition", typeof(ZWaveDefinition), typeof(TextCellConverter));

    public ZWaveDefinition ZWaveDefinition
    {
        get => (ZWaveDefinition)GetValue(ZWaveDefinitionProperty);
        set => SetValue(ZWaveDefinitionProperty, value);
    }

    /// <summary>
    /// The parameter names the column. Line, date, time, delta and hex data are answered for every
    /// item. The radio columns below apply only to the three command-class API types, and any
    /// unknown parameter gives null.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not IntRef refValue) return null;
        var item = InnerZnifferFrames?.GetItem(refValue);
        if (item == null) return null;
        switch (parameter as string)
        {
            case "Line":
                return item.LineNo.ToString();
            case "Date":
                // "d" is the short date pattern of the binding's culture, while the time below
                // always has hours, minutes, seconds and milliseconds.
                return item.CreatedAt.ToString("d", culture);
            case "Time":
                return item.CreatedAt.ToString("HH:mm:ss.fff", culture);
            case "Delta":
                // The delta is taken from the item just before this one in the collection. If
                // there is none, the cell is empty. The cast truncates, so 12.9 ms shows as "12",
                // and it is negative if the earlier item has a later time.
                var previous = InnerZnifferFrames.GetItem(new IntRef(refValue.Value - 1));
                return previous == null ? null : ((long)(item.CreatedAt - previous.CreatedAt).TotalMilliseconds).ToString();
            case "HexData":
                return item.DataBuffer?.GetHex();
        }

        if (item.ApiType != ApiTypes.ApplicationCommand && item.ApiType != ApiTypes.SendData &&
            item.ApiType != ApiTypes.SendDataBridge)
            return null;
        switch (parameter as string)
        {
            case "RSSI":
                return item.Rssi.ToString();
            case "Ch":
                return item.Channel.ToString();
            case "Src":
                return item.Source.ToString();
            case "Dst":
                // Multiple destinations are joined with ", ", for example "3, 7, 12".
                return item.Destinations == null ? null : string.Join(", ", item.Destinations);
            case "Home":
                return item.HomeId?.GetHex();
            case "Data":
                // A header type without an entry in HeaderStore.Headers leaves the Data column
                // empty.
                return HeaderStore.Headers.TryGetValue(item.HeaderType, out var header) ? header.Name : null;
            case "Application":
                if (item.LastPayload == null || ZWaveDefinition == null) return null;
                // Only the commandClasses output is used. Its items are shown through their own
                // ToString, joined with ", ".
                ZWaveDefinition.ParseApplicationObject(item.LastPayload, out var commandClasses);
                return string.Join(", ", commandClasses.Select(x => x.ToString()));
        }

        return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    /// <inheritdoc />
    protected override Freezable CreateInstanceCore()
    {
        return new TextCellConverter();
    }
}
