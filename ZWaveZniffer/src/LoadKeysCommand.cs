/*
 * Adds security keys and then refreshes the decoded view of the current frame. A byte-array
 * parameter is added directly as one key. Any other parameter opens a folder dialog, loads stored
 * keys from the chosen folder and remembers that folder as KeysPath. Both paths end in
 * UpdateFrame, which reports whether decryption now works.
 */
using System.Threading;

namespace ZWaveZniffer
{
    public class LoadKeysCommand : CommandBaseEx
    {
        public Interfaces.IStoredKeysLoader StoredKeysLoader { get; set; }

        public LoadKeysCommand(Interfaces.IZnifferService znifferService) : base(znifferService)
        {
            // The loader is built on the service's own security manager, so the keys it loads go
            // into the same manager the service decrypts with.
            StoredKeysLoader = new Services.StoredKeysLoader(znifferService.SecurityManager);
        }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            var key = parameter as byte[];
            if (key == null)
            {
                // The dialog opens at the last folder keys were loaded from.
                ZnifferModel.FolderBrowserDialog.FolderPath = ZnifferModel.KeysPath;
                if (ZnifferService.ShowDialog.Invoke(ZnifferModel.FolderBrowserDialog, new Utils.UI.DialogSettings { Title = "Z-Wave Zniffer", Description = "Insert or browse folder", IsModal = true }))
                    if (ZnifferModel.FolderBrowserDialog.FolderPath != null)
                    {
                        var savePath = ZnifferModel.FolderBrowserDialog.FolderPath;
                        StoredKeysLoader.LoadKeys(savePath);
                        // KeysPath is updated only after LoadKeys returns, so a load that throws
                        // does not change the remembered folder.
                        ZnifferModel.KeysPath = savePath;
                        UpdateFrame();
                    }
            }
            else
            {
                ZnifferService.SecurityManager.AddNewSecurityKey(key);
                UpdateFrame();
            }
        }

        void UpdateFrame()
        {
            ZnifferService.UpdateFrameInfo(null);
            // UpdateFrameInfo(null) re-decodes the frame. IsDecrypted afterwards decides between a
            // retry prompt and an empty error message.
            if (!ZnifferModel.FrameInfoModel.IsDecrypted)
                ZnifferModel.FrameInfoModel.ErrorMessage = "Incorrect key. Please click on \"Decrypt\" button and try again.";
            else
                ZnifferModel.FrameInfoModel.ErrorMessage = "";
        }

        protected override bool CanCancelInner(object parameter) { return true; }
    }
}
