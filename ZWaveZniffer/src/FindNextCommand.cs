/*
 * Searches forward through the listed trace frames on a background thread: it closes the find
 * popup, writes its fields into the find criteria, then tests frames after the selected one and
 * sets the first match as the trace's GoToItem, or reports that none is left. It works on the
 * trace model given at construction.
 */
using System.Threading;
using Utils.UI;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    public class FindNextCommand : CommandBaseEx
    {
        private ITraceModel CurrentTraceModel;

        public FindNextCommand(IZnifferService znifferService, ITraceModel traceModel)
            : base(znifferService)
        {
            CurrentTraceModel = traceModel;
            UseBackgroundThread = true;
            Text = "Find Next";
        }

        #region Overrides
        protected override bool CanCancelInner(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Goes to the first listed frame after the selected one that passes the find criteria.
        /// The list is walked by index, so frames added meanwhile do not break the walk.
        /// </summary>
        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            ZnifferModel.BusyMessage = "Searching...";

            CurrentTraceModel.FindFilterModel.IsPopupOpen = false;
            // Criteria are written before the scan, so the search uses what was just entered in
            // the popup.
            CurrentTraceModel.FindFilterModel.FillTo(
                CurrentTraceModel.FindFilterObject,
                CurrentTraceModel.ZWaveDefinition);

            var frames = CurrentTraceModel.ZnifferFrames;
            // With no frame list the run ends without a message.
            if (frames == null)
                return;
            int start = 0;
            if (CurrentTraceModel.SelectedItem != null)
            {
                for (int i = 0; i < frames.Count; i++)
                {
                    // The selected frame is found by Value; if it is missing from the list the
                    // search starts at the top.
                    if (frames[i].Value == CurrentTraceModel.SelectedItem.Value)
                    {
                        start = i + 1;
                        break;
                    }
                }
            }
            for (int i = start; i < frames.Count && !cancellationToken.IsCancellationRequested; i++)
            {
                // Frames with no stored item are skipped.
                var dataItem = ZnifferService.InnerZnifferFrames.GetItem(frames[i]);
                if (dataItem != null && CurrentTraceModel.FindFilterObject.IsMatch(dataItem))
                {
                    CurrentTraceModel.GoToItem = frames[i];
                    return;
                }
            }
            // A cancelled search ends quietly, without the no-match message.
            if (!cancellationToken.IsCancellationRequested)
            {
                ZnifferService.ShowDialog(new MessageBoxViewModel { HasCancel = false }, new DialogSettings { Title = "Z-Wave Zniffer", Description = "No more matching frames found.", IsModal = true });
            }
        }
        #endregion
    }
}
