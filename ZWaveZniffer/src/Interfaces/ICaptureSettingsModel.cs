/*
 * Wraps one read-write CaptureSettings item, which the container exposes as its capture settings
 * dialog.
 */
namespace ZWaveZniffer.Interfaces
{
  public interface ICaptureSettingsModel
  {
    Utils.UI.CaptureSettings Item { get; set; }
  }
}
