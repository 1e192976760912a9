/*
 * Enabled only while the document is Started; executing pauses the service, then notifies
 * listeners with the zniffer toggle set to false.
 */
using System.Threading;

namespace ZWaveZniffer
{
    // Pause capturing; a later start resumes it
    public class PauseCommand : CommandBaseEx
    {
        public PauseCommand(Interfaces.IZnifferService znifferService) : base(znifferService)
        {
            SetCanExecute(param => ZnifferModel.State == AppDocumentStates.Started);
        }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            ZnifferService.Pause();
            // Sent only after Pause returns.
            ZnifferService.ZnifferModel.NotifyZnifferChanged(Enums.NotifyZnifferProperty.ToggleZniffer, false);
        }
    }
}
