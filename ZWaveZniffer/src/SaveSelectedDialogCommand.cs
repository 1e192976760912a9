/*
 * Asks for a target file and starts a SaveSelectedCommand for it asynchronously. The dialog runs
 * here, and the writing happens in that separate command.
 */
using System.Threading;

namespace ZWaveZniffer
{
    public class SaveSelectedDialogCommand : CommandBaseEx
    {
        const string FileDialogFilter = "Zniffer files (*.zlf;*.zwlf)|*.zlf;*.zwlf|Trace files (*.zwlf)|*.zwlf|All Files|*.*";

        public SaveSelectedDialogCommand(Interfaces.IZnifferService znifferService): base(znifferService) 
        {
            // The command is available only when a trace model exists and at least one frame is
            // selected.
            SetCanExecute(param => ZnifferModel.TraceModel != null && ZnifferModel.TraceModel.SelectedItems != null && ZnifferModel.TraceModel.SelectedItems.Count > 0);
        }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken) 
        {
            // The selection check is repeated, so a direct call with a null or empty selection
            // opens no dialog.
            if(ZnifferModel.TraceModel.SelectedItems != null && ZnifferModel.TraceModel.SelectedItems.Count > 0)
            { 
                ZnifferModel.SaveFileDialog.Filter = SaveSelectedDialogCommand.FileDialogFilter;
                // A cancelled dialog or a null file name starts nothing.
                if (ZnifferService.ShowDialog(ZnifferModel.SaveFileDialog, new Utils.UI.DialogSettings()) && ZnifferModel.SaveFileDialog.FileName != null)
                    new Commands.CommandRunner().ExecuteAsync(new SaveSelectedCommand(ZnifferService, ZnifferModel.SaveFileDialog.FileName), null);
            }
        }
    }
}
