using System.Threading;
using ZWave.ZnifferApplication;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    // Remove every criterion of the trace filter and list all frames again
    public class DropFilterCommand : CommandBaseEx
    {
        public DropFilterCommand(IZnifferService znifferService) : base(znifferService)
        {
            // Also while the view is still filtered after its last criterion was cleared.
            SetCanExecute(param => ZnifferModel.TraceModel.FilterObject.HasFilter || ZnifferModel.TraceModel.FilterObject.IsEnabled);
        }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            ZnifferModel.TraceModel.FilterObject = new FilterObject();
            ZnifferService.RefreshZnifferFrames(ZnifferModel.TraceModel, cancellationToken);
        }
    }
}
