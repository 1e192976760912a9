using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    /// <summary>
    /// Holds the file name and filter for an open dialog.
    /// </summary>
    public class OpenFileDialogViewModel : IOpenFileModel
    {
        public string FileName { get; set; }
        public string Filter { get; set; }
    }
}
