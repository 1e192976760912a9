/*
 * Highlights frames by both source and destination of the selected trace frame. The selected
 * reference is resolved to its data item, which is passed to HighlightAsFrame in SourceDestination
 * mode.
 */
using System.Threading;
namespace ZWaveZniffer
{
    public class HSrcDestCommand : CommandBaseEx
    {
        Interfaces.ITraceModel CurrentTraceModel;

        public HSrcDestCommand(Interfaces.IZnifferService znifferService, Interfaces.ITraceModel traceModel)
            : base(znifferService)
        {
            CurrentTraceModel = traceModel;
            // The command is available only while a frame is selected. ExecuteInner still checks
            // for null and, with no selection, passes a null item.
            SetCanExecute(param => CurrentTraceModel.SelectedItem != null);
        }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            ZWave.ZnifferApplication.DataItem dataItem = null;
            if (CurrentTraceModel.SelectedItem != null)
                dataItem = ZnifferService.InnerZnifferFrames.GetItem(CurrentTraceModel.SelectedItem);
            CurrentTraceModel.HighlightAsFrame(dataItem, Enums.HighlightFrameModes.SourceDestination);
        }
    }
}
