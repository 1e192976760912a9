/*
 * Opens the column filter popup for a trace. It first copies the current filter object into the
 * filter view model, then takes the popup's name from the parameter and opens it, so the popup
 * shows the filter values already applied.
 */
using System.Threading;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    public class ColumnFilterCommand : CommandBaseEx
    {
        private ITraceModel CurrentTraceModel;

        public ColumnFilterCommand(IZnifferService znifferService, ITraceModel traceModel)
            : base(znifferService)
        {
            CurrentTraceModel = traceModel;
        }

        #region Overrides
        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            ((FilterViewModel)CurrentTraceModel.FilterModel).FillFrom(CurrentTraceModel.FilterObject);

            CurrentTraceModel.FilterModel.Name = parameter as string;
            CurrentTraceModel.FilterModel.IsPopupOpen = true;
        }
        #endregion
    }
}
