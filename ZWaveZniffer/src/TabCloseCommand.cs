using System.Linq;
using System.Threading;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    /// <summary>
    /// Closes the trace tab given as the parameter, or else the last one added; the document's own
    /// trace has no tab to close.
    /// </summary>
    public class TabCloseCommand : CommandBaseEx
    {
        public TabCloseCommand(IZnifferService znifferService)
            : base(znifferService)
        {
            SetCanExecute(param => ZnifferModel.TraceViewModels.Count > 0);
        }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            var traceModel = parameter as ITraceModel ?? ZnifferModel.TraceViewModels.LastOrDefault();
            if (traceModel != null)
                ZnifferModel.TraceViewModels.Remove(traceModel);
        }
    }
}
