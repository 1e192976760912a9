/*
 * Asks for a target file and starts a SaveFilteredCommand for it asynchronously. The dialog runs
 * here, and the writing happens in that separate command.
 */
using System.Threading;

namespace ZWaveZniffer
{
    /// <summary>
    /// Save filtered frames into file
    /// </summary>
    public class SaveFilteredDialogCommand : CommandBaseEx
    {
        const string FileDialogFilter = "Zniffer files (*.zlf;*.zwlf)|*.zlf;*.zwlf|Trace files (*.zwlf)|*.zwlf|All Files|*.*";

        public SaveFilteredDialogCommand(Interfaces.IZnifferService znifferService): base(znifferService) 
        {
            // The command is available only while the filter is enabled.
            SetCanExecute(param => ZnifferModel.TraceModel.FilterObject.IsEnabled);
        }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken) 
        {
            ZnifferModel.SaveFileDialog.Filter = SaveFilteredDialogCommand.FileDialogFilter;
            // A cancelled dialog or a null file name starts nothing.
            if (ZnifferService.ShowDialog(ZnifferModel.SaveFileDialog, new Utils.UI.DialogSettings()) && ZnifferModel.SaveFileDialog.FileName != null)
                new Commands.CommandRunner().ExecuteAsync(new SaveFilteredCommand(ZnifferService, ZnifferModel.SaveFileDialog.FileName), null);
        }
    }
}
