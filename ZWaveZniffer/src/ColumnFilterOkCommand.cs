/*
 * Applies the values edited in the column filter popup. It closes the popup, writes the view model
 * back into the trace's filter object together with the Z-Wave definition, then re-filters the
 * trace's frames on a background thread that reports it can be cancelled.
 */
using System.Threading;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    public class ColumnFilterOkCommand : CommandBaseEx
    {
        private ITraceModel CurrentTraceModel;

        public ColumnFilterOkCommand(IZnifferService znifferService, ITraceModel traceModel)
            : base(znifferService)
        {
            CurrentTraceModel = traceModel;
            UseBackgroundThread = true;
            Text = "OK";
        }

        #region Overrides
        protected override bool CanCancelInner(object parameter)
        {
            return true;
        }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            ZnifferModel.BusyMessage = "Filtering...";

            CurrentTraceModel.FilterModel.IsPopupOpen = false;
            CurrentTraceModel.FilterModel.FillTo(
                CurrentTraceModel.FilterObject,
                CurrentTraceModel.ZWaveDefinition);

            // Filtering is switched on only when the new values amount to a filter. An empty
            // result leaves IsEnabled as it was.
            if (CurrentTraceModel.FilterObject.HasFilter)
            {
                CurrentTraceModel.FilterObject.IsEnabled = true;
            }

            // The refresh gets the command's token, so it can observe cancellation.
            ZnifferService.RefreshZnifferFrames(CurrentTraceModel, cancellationToken);
        }
        #endregion
    }
}
