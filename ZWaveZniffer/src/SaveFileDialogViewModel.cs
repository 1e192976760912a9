/*
 * A plain holder for a save dialog's file name and filter, with no change notification.
 */
using Microsoft.Win32;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    public class SaveFileDialogViewModel : ISaveFileModel
    {
        public string FileName { get; set; }
        public string Filter { get; set; }
    }
}
