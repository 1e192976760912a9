using System.Threading;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    // ? /save-filtered
    // filepath;
    // Save filtered frames into file
    public class SaveFilteredCommand: CommandBaseEx
    {
        public string FileName { get; set; }

        public SaveFilteredCommand(Interfaces.IZnifferService znifferService, string fileName): base(znifferService) 
        {
            UseBackgroundThread = true;
            FileName = fileName;
        }

        protected override bool CanCancelInner(object parameter) { return true; }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            ZnifferModel.TraceModel.SaveFilteredFrames(FileName, ZnifferModel.StorageHeader, ZnifferService.SessionId, cancellationToken);
        }
    }
}
