/*
 * Highlights frames in a trace that match the selected frame by command. The selected item is
 * looked up in the inner frame store and passed to HighlightAsFrame in Command mode. The command
 * can execute only with a selection, and a missing selection at run time passes null.
 */
using System.Threading;
using ZWave.ZnifferApplication;
using ZWaveZniffer.Enums;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    public class HCmdCommand : CommandBaseEx
    {
        private ITraceModel CurrentTraceModel;

        public HCmdCommand(IZnifferService znifferService, ITraceModel traceModel)
            : base(znifferService)
        {
            CurrentTraceModel = traceModel;
            SetCanExecute(param => CurrentTraceModel.SelectedItem != null);
        }

        #region Overrides
        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            DataItem di = null;
            if (CurrentTraceModel.SelectedItem != null)
            {
                di = ZnifferService.InnerZnifferFrames.GetItem(CurrentTraceModel.SelectedItem);
            }
            CurrentTraceModel.HighlightAsFrame(di, HighlightFrameModes.Command);
        }
        #endregion
    }
}
