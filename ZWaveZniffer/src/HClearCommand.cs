/*
 * Clears frame highlighting in the trace model by calling HighlightAsFrame in Clear mode. It sets
 * no can-execute condition of its own, so it also runs with nothing selected and then passes a
 * null frame.
 */
using System.Threading;
namespace ZWaveZniffer
{
    public class HClearCommand: CommandBaseEx
    {
        Interfaces.ITraceModel CurrentTraceModel;

        public HClearCommand(Interfaces.IZnifferService znifferService, Interfaces.ITraceModel traceModel): base(znifferService) 
        {
             CurrentTraceModel = traceModel;
        }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken) 
        {
            ZWave.ZnifferApplication.DataItem dataItem = null;
            if (CurrentTraceModel.SelectedItem != null)
                dataItem = ZnifferService.InnerZnifferFrames.GetItem(CurrentTraceModel.SelectedItem);
            CurrentTraceModel.HighlightAsFrame(dataItem, Enums.HighlightFrameModes.Clear);
       }
    }
}
