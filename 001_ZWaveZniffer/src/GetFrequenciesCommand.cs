using System.Threading;
using Utils.UI;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    public class GetFrequenciesCommand : CommandBaseEx
    {
        public GetFrequenciesCommand(IZnifferService znifferService)
            : base(znifferService)
        {
            // Unavailable while a capture is Started or Paused.
            SetCanExecute(param => (
                ZnifferModel.State != AppDocumentStates.Started &&
                ZnifferModel.State != AppDocumentStates.Paused));
        }

        #region Overrides
        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
        }
        #endregion
    }
}
