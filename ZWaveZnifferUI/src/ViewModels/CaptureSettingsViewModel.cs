/*
 * Dialog model that exposes a new CaptureSettings instance as Item. OkCommand has no can-execute
 * predicate and only invokes Close, which the host must assign; BrowseFileCommand is never
 * assigned here.
 */
namespace ZWaveZnifferUI.ViewModels
{
    using System;
    using Utils.UI;
    using ZWaveZniffer;
    using ZWaveZniffer.Interfaces;

    public class CaptureSettingsViewModel : EntityBase, IDialogModel, ICaptureSettingsModel
    {
        public Action Close { get; set; }

        public CommandBase OkCommand { get; set; }

        public SaveFileCommand BrowseFileCommand { get; set; }

        public CaptureSettings Item { get; set; }

        public CaptureSettingsViewModel()
        {
            this.OkCommand = new CommandBase((x, y) => this.Close(), null);
            this.Item = new CaptureSettings();
        }
    }
}
