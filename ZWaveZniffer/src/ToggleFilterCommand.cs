/*
 * Reapplies the current filter by resetting FilteredCount to zero and having the service refresh
 * the trace model's frames. The command is available only when the filter object reports
 * HasFilter.
 */
using System.Threading;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    // Apply current filter
    public class ToggleFilterCommand : CommandBaseEx
    {
        public ToggleFilterCommand(IZnifferService znifferService): base(znifferService)
        {
            SetCanExecute(param => ZnifferModel.TraceModel.FilterObject.HasFilter);
        }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            ZnifferService.ZnifferModel.TraceModel.FilterObject.FilteredCount = 0;
            ZnifferService.RefreshZnifferFrames(ZnifferModel.TraceModel, cancellationToken);
        }
    }
}
