using System;
using System.Threading;
using Utils.UI;
using ZWave;
using ZWave.Layers;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    /// <summary>
    /// Asks for a trace file, lets the user pick a part of a large one, and starts reading it.
    /// </summary>
    public class OpenCommand : CommandContainerBase
    {
        private const string FileDialogFilter = "Zniffer files (*.zlf;*.zwlf)|*.zlf;*.zwlf|Trace files (*.zwlf)|*.zwlf|All Files|*.*";

        private readonly OpenFileDialogViewModel _openFileDialog = new OpenFileDialogViewModel();

        public OpenCommand(IZnifferContainer container, Func<object, DialogSettings, bool> showDialog)
            : base(container, showDialog)
        {
        }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            _openFileDialog.Filter = FileDialogFilter;
            if (_showDialog(_openFileDialog, new DialogSettings()))
            {
                // A file without a trace header is refused before it becomes the data source.
                if (StorageReader.OpenHeader(_openFileDialog.FileName) == null)
                {
                    _showDialog(new MessageBoxViewModel { HasCancel = false }, new DialogSettings { Title = "Z-Wave Zniffer", Description = "Not a Zniffer trace file.", IsModal = true });
                    return;
                }
                Container.DataSourceService.DataSourceModel.CurrentFile = new FileDataSource(_openFileDialog.FileName);
                if (Container.DataSourceService.SelectRange())
                    new Commands.CommandRunner().ExecuteAsync(Container.StartCommand, null);
            }
        }
    }
}
