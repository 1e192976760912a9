/*
 * Writes the frames that pass the current filter to FileName on a background thread, through the
 * trace model, with the storage header and session ID. The token is passed on for cancellation. An
 * IOException is shown in a message dialog instead of being thrown on.
 */
using System.Threading;
using System.IO;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    // Save filtered frames into file
    public class SaveFilteredCommand: CommandBaseEx
    {
        /// <summary>
        /// The file name is fixed when the command is built. SaveFilteredDialogCommand passes the
        /// name chosen in its dialog.
        /// </summary>
        public string FileName { get; set; }

        public SaveFilteredCommand(Interfaces.IZnifferService znifferService, string fileName): base(znifferService) 
        {
            UseBackgroundThread = true;
            FileName = fileName;
        }

        protected override bool CanCancelInner(object parameter) { return true; }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            try
            {
                ZnifferModel.TraceModel.SaveFilteredFrames(FileName, ZnifferModel.StorageHeader, ZnifferService.SessionId, cancellationToken);
            }
            catch (IOException e)
            {
                ZnifferService.ShowDialog(new MessageBoxViewModel { HasCancel = false }, new Utils.UI.DialogSettings { Title = "Z-Wave Zniffer", Description = e.Message, IsModal = true });
            }
        }
    }
}
