/*
 * Removes the node ID filter from a trace and re-filters its frames on a background thread,
 * passing the cancellation token to the refresh. IsEnabled is left unchanged, so any other filters
 * stay in force.
 */
using System.Threading;
using ZWave.ZnifferApplication;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    public class FNodeIdClearCommand : CommandBaseEx
    {
        private ITraceModel CurrentTraceModel;

        public FNodeIdClearCommand(IZnifferService znifferService, ITraceModel traceModel)
            : base(znifferService)
        {
            CurrentTraceModel = traceModel;
            UseBackgroundThread = true;
        }

        #region Overrides
        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            CurrentTraceModel.FilterObject.FilterNodeId = null;
            ZnifferService.RefreshZnifferFrames(CurrentTraceModel, cancellationToken);
        }
        #endregion
    }
}
