/*
 * Enabled while the document is Started or Paused, so a stopped or never-started document has
 * nothing to restart; executing leaves all the work to the service's Restart.
 */
using System.Threading;

namespace ZWaveZniffer
{
    // Clear the captured frames and go on capturing
    public class RestartCommand : CommandBaseEx
    {
        public RestartCommand(Interfaces.IZnifferService znifferService) : base(znifferService)
        {
            SetCanExecute(param => ZnifferModel.State == AppDocumentStates.Started || ZnifferModel.State == AppDocumentStates.Paused);
        }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            ZnifferService.Restart();
        }
    }
}
