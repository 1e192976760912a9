/*
 * Asks the user for a security key in a modal dialog and adds it to the security manager as a
 * permanent or a temporary key. It then rebuilds the frame info and shows whether the frame now
 * decrypts, setting an error message if it does not.
 */
using System.Threading;
using Utils.UI;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    public class DecryptCommand : CommandBaseEx
    {
        public DecryptCommand(IZnifferService znifferService)
            : base(znifferService)
        {

        }

        #region Overrides
        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            EnterKeyViewModel enterKeyViewModel = new EnterKeyViewModel();
            bool? result = ZnifferService.ShowDialog(enterKeyViewModel, new DialogSettings
            {
                Title = "Enter Key",
                IsModal = true,
            });
            if (result == true)
            {
                if (!enterKeyViewModel.IsTempKey)
                {
                    ZnifferService.SecurityManager.AddNewSecurityKey(enterKeyViewModel.KeyValue);
                }
                else
                {
                    ZnifferService.SecurityManager.AddNewTempSecurityKey(enterKeyViewModel.KeyValue);
                }
                // The frame info is rebuilt after the key is added, and IsDecrypted is read only
                // after that.
                ZnifferService.UpdateFrameInfo(null);

                // Only an explicit false counts as failure. On success the error message is
                // emptied and GoToItem is reset to null.
                if (ZnifferModel.FrameInfoModel.IsDecrypted == false)
                {
                    ZnifferModel.FrameInfoModel.ErrorMessage = "Incorrect key. Please click on \"Decrypt\" button and try again.";
                }
                else
                {
                    ZnifferModel.FrameInfoModel.ErrorMessage = "";
                    ZnifferModel.TraceModel.GoToItem = null;
                }
            }
        }
        #endregion
    }
}
