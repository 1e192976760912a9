/*
 * Saves the captured trace to a file chosen in a save dialog, on a background thread. For .zlf or
 * .zwlf targets, the data file is copied, its header is written, and newly added network keys are
 * attached. Any other extension gets a text export with one hex line per received frame. Both
 * paths clear HasUnsavedData on success and show an IOException message in a dialog.
 */
using System.IO;
using System.Threading;
using Utils;
using ZWave;
using ZWave.Layers;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    // Store current captured data into file
    public class SaveCommand : CommandBaseEx
    {
        /// <summary>
        /// The text export waits on this event until the reader raises FileDataSourceSet, which
        /// keeps the writer and reader open until then. It is an auto-reset event, so each wait
        /// uses up one signal.
        /// </summary>
        AutoResetEvent _signal;
        const string FileDialogFilter = "Zniffer files (*.zlf;*.zwlf)|*.zlf;*.zwlf|Trace files (*.zwlf)|*.zwlf|Raw data Files|*.txt|All Files|*.*";

        public SaveCommand(Interfaces.IZnifferService znifferService): base(znifferService)
        {
            UseBackgroundThread = true;
            _signal = new AutoResetEvent(false);
        }

        /// <summary>
        /// The save can be cancelled.
        /// </summary>
        protected override bool CanCancelAction(object param) { return true; }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            ZnifferModel.SaveFileDialog.Filter = FileDialogFilter;
            if (ZnifferService.ShowDialog(ZnifferModel.SaveFileDialog, new Utils.UI.DialogSettings()))
            {
                // savePath - файл с данными
                var savePath = ZnifferService.ZnifferModel.StoragePath;
                // FileZnifferService не создает zlf-файл в процессе работы, поэтому берем первоисточник
                if (ZnifferService is Services.FileZnifferService)
                    savePath = ZnifferService.ZnifferModel.DataSource.SourceName;
                // The extension check is case-sensitive: "trace.ZLF" does not match and goes to
                // the text export.
                if (Path.HasExtension(ZnifferModel.SaveFileDialog.FileName) && (Path.GetExtension(ZnifferModel.SaveFileDialog.FileName) == ".zlf" || Path.GetExtension(ZnifferModel.SaveFileDialog.FileName) == ".zwlf"))
                {
                    try
                    {
                        // на тот случай, если расширения файла zlf и zwlf (целевые) совпадают,
                        // то избегаем повторного копирования
                        if (Path.GetFullPath(savePath) != Path.GetFullPath(ZnifferModel.SaveFileDialog.FileName))
                            File.Copy(Path.GetFullPath(savePath), ZnifferModel.SaveFileDialog.FileName, true);
                        // The header is written to the target even when it is the same file as the
                        // source and no copy was made.
                        ZWave.StorageWriter.SaveHeader(ZnifferModel.SaveFileDialog.FileName, ZnifferModel.StorageHeader);
                        // добавляем недобавленные ключи безопасности
                        var attachmentEx = ZnifferService.SecurityManager.GetNewlyAddedNetworkKeysAttachment();
                        // A null attachment means no keys were added, so only the header is
                        // written.
                        if (attachmentEx != null)
                            ZWave.StorageWriter.SetAttachments(ZnifferModel.SaveFileDialog.FileName, ZnifferService.SessionId, new StorageAttachment[] { attachmentEx });
                        // Cleared only after the copy, header and attachments all succeed. An
                        // IOException skips this line.
                        ZnifferModel.HasUnsavedData = false;
                    }
                    catch (IOException e)
                    {
                        // An IOException from the copy or the header write is shown in a modal
                        // message box with no cancel button.
                        ZnifferService.ShowDialog(new MessageBoxViewModel { HasCancel = false }, new Utils.UI.DialogSettings { Title = "Z-Wave Zniffer", Description = e.Message, IsModal = true });
                    }
                }
                else
                {
                    try
                    {
                        // The target is opened with StreamWriter, which creates or overwrites it,
                        // before the source is read.
                        using (TextWriter writeFile = new StreamWriter(ZnifferModel.SaveFileDialog.FileName))
                        {
                            using (var storageReader = new StorageReader())
                            {
                                // Both handlers are attached before Open so that no event is
                                // missed. Each DataReceived event writes one line holding one
                                // frame's buffer as hex.
                                storageReader.FileDataSourceSet += (sender, arg) => _signal.Set();
                                storageReader.DataReceived += (sender, arg) => { writeFile.WriteLine(arg.Value.GetDataBuffer().GetHex()); };
                                ZnifferModel.BusyMessage = "Saving...";
                                storageReader.Open(Path.GetFullPath(savePath), 0L, 0L, cancellationToken);
                                // Blocks this background thread until FileDataSourceSet fires.
                                // Only then do the usings close the reader and the writer.
                                _signal.WaitOne();
                            }
                        }
                        // Reached only when the whole text export finished without an IOException.
                        ZnifferModel.HasUnsavedData = false;
                    }
                    catch (IOException e)
                    {
                        // The event is reset on error so that a later wait does not find a stale
                        // state.
                        _signal.Reset();
                        ZnifferService.ShowDialog(new MessageBoxViewModel { HasCancel = false }, new Utils.UI.DialogSettings { Title = "Z-Wave Zniffer", Description = e.Message, IsModal = true });
                    }
                }
            }
        }
    }
}
