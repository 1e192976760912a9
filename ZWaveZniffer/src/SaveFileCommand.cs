/*
 * Lets the user pick a .zlf target in a save dialog and, when confirmed, writes the chosen name
 * into the capture settings dialog's item. No data is written here. The constructor wires _execute
 * to ExecuteInner.
 */
using System;
using System.Threading;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    public class SaveFileCommand : CommandContainerBase
    {
        public ISaveFileModel _saveFileDialog;

        public SaveFileCommand(IZnifferContainer container, Func<object, Utils.UI.DialogSettings, bool> showDialog)
            : base(container, showDialog)
        {
            _saveFileDialog = new SaveFileDialogViewModel();
            _execute = ExecuteInner;
        }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            _saveFileDialog.Filter = "Zniffer files (*.zlf)|*.zlf|All Files|*.*";
            // A cancelled dialog leaves the capture settings file name unchanged.
            if (_showDialog(_saveFileDialog, new Utils.UI.DialogSettings {  }))
                Container.CaptureSettingsDialog.Item.FileName = _saveFileDialog.FileName;
        }
    }
}
