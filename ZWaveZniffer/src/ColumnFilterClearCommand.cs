/*
 * Clears the filter for one column of a given trace model. The command parameter names the column,
 * and the matching filter property on the trace's filter object is set to null. It only resets
 * that value: it neither refreshes the frames nor changes whether filtering is enabled.
 */
using System.Threading;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    public class ColumnFilterClearCommand : CommandBaseEx
    {
        private ITraceModel CurrentTraceModel;

        public ColumnFilterClearCommand(IZnifferService znifferService, ITraceModel traceModel)
            : base(znifferService)
        {
            CurrentTraceModel = traceModel;
        }

        #region Overrides
        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            // A null or non-string parameter leaves every filter untouched.
            string columnName = parameter as string;
            if (columnName != null)
            {
                // Short and long column captions map to the same filter, so "Src" and "Source"
                // both clear FilterSource. A name that matches no case does nothing.
                switch (columnName)
                {
                    case "Src":
                    case "Source":
                        CurrentTraceModel.FilterObject.FilterSource = null;
                        break;
                    case "Dst":
                    case "Destination":
                        CurrentTraceModel.FilterObject.FilterDestination = null;
                        break;
                    case "Data":
                        CurrentTraceModel.FilterObject.FilterData = null;
                        break;
                    case "Speed":
                        CurrentTraceModel.FilterObject.FilterSpeed = null;
                        break;
                    case "RSSI":
                        CurrentTraceModel.FilterObject.FilterRssi = null;
                        break;
                    case "Home":
                    case "Home Id":
                        CurrentTraceModel.FilterObject.FilterHomeId = null;
                        break;
                    // The Application column is backed by the payload filter.
                    case "Application":
                        CurrentTraceModel.FilterObject.FilterPayload = null;
                        break;
                }
            }
        }
        #endregion
    }
}
