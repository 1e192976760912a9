/*
 * Removes the home ID filter from a trace and re-filters its frames on a background thread,
 * passing the cancellation token to the refresh. IsEnabled is left unchanged, so any other filters
 * still apply.
 */
using System.Threading;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    public class FHomeIdClearCommand : CommandBaseEx
    {
        private ITraceModel CurrentTraceModel;

        public FHomeIdClearCommand(IZnifferService znifferService, ITraceModel traceModel)
            : base(znifferService)
        {
            CurrentTraceModel = traceModel;
            UseBackgroundThread = true;
        }

        #region Overrides
        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            CurrentTraceModel.FilterObject.FilterHomeId = null;
            ZnifferService.RefreshZnifferFrames(CurrentTraceModel, cancellationToken);
        }
        #endregion
    }
}
