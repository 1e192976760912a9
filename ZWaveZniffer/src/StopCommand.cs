/*
 * Stops the zniffer service, then raises NotifyZnifferChanged with ToggleZniffer and false. The
 * command is available only in the Started or Paused state.
 */
using System.Threading;

namespace ZWaveZniffer
{
    // Stop capturing
    public class StopCommand: CommandBaseEx
    {
        public StopCommand(Interfaces.IZnifferService znifferService) : base(znifferService)
        {
            SetCanExecute(param => ZnifferModel.State == AppDocumentStates.Started || ZnifferModel.State == AppDocumentStates.Paused);
        }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            ZnifferService.Stop();
            ZnifferService.ZnifferModel.NotifyZnifferChanged(Enums.NotifyZnifferProperty.ToggleZniffer, false);
        }
    }
}
