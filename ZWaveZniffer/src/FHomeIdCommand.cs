/*
 * Filters a trace by the home ID of the selected frame, either showing or hiding frames with that
 * home ID. It then turns filtering on and refreshes the frames on a background thread. A null or
 * non-string parameter means show. A string is parsed as a bool, and one that fails to parse
 * leaves isDisplay false, because TryParse sets its out value to false.
 */
using System.Collections.Generic;
using System.Threading;
using Utils;
using ZWave.ZnifferApplication;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    public class FHomeIdCommand : CommandBaseEx
    {
        private ITraceModel CurrentTraceModel;

        public FHomeIdCommand(IZnifferService znifferService, ITraceModel traceModel)
            : base(znifferService)
        {
            CurrentTraceModel = traceModel;
            UseBackgroundThread = true;
            SetCanExecute(param => CurrentTraceModel.SelectedItem != null);
        }

        #region Overrides
        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            // Frames without a four-byte home ID change nothing.
            DataItem di = ZnifferService.InnerZnifferFrames.GetItem(CurrentTraceModel.SelectedItem);

            if (di.HomeId != null && di.HomeId.Length == 4)
            {
                // The filtered count is reset to zero before the new filter is applied.
                CurrentTraceModel.FilterObject.FilteredCount = 0;

                bool isDisplay = true;
                if (parameter != null)
                {
                    string strIsDisplay = parameter as string;
                    if (strIsDisplay != null)
                    {
                        bool.TryParse(strIsDisplay, out isDisplay);
                    }
                }

                List<ByteIndex[]> filterHomeId = CurrentTraceModel.FilterObject.FilterHomeId;

                if (filterHomeId == null)
                {
                    filterHomeId = new List<ByteIndex[]>();
                }
                else
                {
                    // Existing entries are dropped when showing, or when switching from show to
                    // hide. Hiding while already hiding keeps them, so several home IDs can be
                    // hidden together: hide A then hide B leaves [A, B], and showing C afterwards
                    // leaves [C].
                    if ((CurrentTraceModel.FilterObject.IsDisplayHomeId && isDisplay == false) || isDisplay == true)
                    {
                        filterHomeId.Clear();
                    }
                }

                CurrentTraceModel.FilterObject.IsDisplayHomeId = isDisplay;
                // The home ID is stored as four ByteIndex entries, one per byte, in the same order
                // as the frame's bytes.
                filterHomeId.Add(new ByteIndex[4]
                    {
                        new ByteIndex(di.HomeId[0]),
                        new ByteIndex(di.HomeId[1]),
                        new ByteIndex(di.HomeId[2]),
                        new ByteIndex(di.HomeId[3]),
                    });

                CurrentTraceModel.FilterObject.FilterHomeId = filterHomeId;
                CurrentTraceModel.FilterObject.IsEnabled = true;
                ZnifferService.RefreshZnifferFrames(CurrentTraceModel, cancellationToken);
            }
        }
        #endregion
    }
}
