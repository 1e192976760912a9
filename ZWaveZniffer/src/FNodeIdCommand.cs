/*
 * Builds a node-ID filter from the selected trace frame and reapplies it on a background thread.
 * In the two-character parameter, the first digit picks the frame's source ("0") or destination
 * ("1"). The second digit is stored as IsDisplayNodeId ("1" true, "0" false). The chosen ID is
 * merged into FilterNodeId, the filter is enabled, and the service refreshes the frames.
 */
using System.Collections.Generic;
using System.Threading;
namespace ZWaveZniffer
{
    public class FNodeIdCommand : CommandBaseEx
    {
        Interfaces.ITraceModel CurrentTraceModel;

        public FNodeIdCommand(Interfaces.IZnifferService znifferService, Interfaces.ITraceModel traceModel)
            : base(znifferService)
        {
            CurrentTraceModel = traceModel;
            UseBackgroundThread = true;
            // The command is available only while a frame is selected.
            SetCanExecute(param => CurrentTraceModel.SelectedItem != null);
        }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            var dataItem = ZnifferService.InnerZnifferFrames.GetItem(CurrentTraceModel.SelectedItem);
            ushort? nodeId = null;
            var isFilter = true;
            switch (parameter as string)
            {
                case "00": nodeId = dataItem.Source; isFilter = false; break;
                case "01": nodeId = dataItem.Source; break;
                // The destination options do nothing when the frame has no destinations. nodeId
                // then stays null and the filter is not touched.
                case "10": if (dataItem.Destinations != null && dataItem.Destinations.Length > 0) { nodeId = dataItem.Destination; isFilter = false; } break;
                case "11": if (dataItem.Destinations != null && dataItem.Destinations.Length > 0) nodeId = dataItem.Destination; break;
            }
            if (nodeId.HasValue)
            {
                CurrentTraceModel.FilterObject.FilteredCount = 0;
                List<ushort> list = null;
                if (CurrentTraceModel.FilterObject.FilterNodeId != null)
                    list = new List<ushort>(CurrentTraceModel.FilterObject.FilterNodeId);
                // The old IsDisplayNodeId must be read here, before it is overwritten below. The
                // list is cleared for any "1" mode, or when switching from "1" to "0". Only
                // repeated "0" choices build up a list: "00" on node 2, then "00" on node 5, gives
                // [2, 5].
                if (list != null && ((CurrentTraceModel.FilterObject.IsDisplayNodeId && !isFilter) | isFilter))
                    list.Clear();
                CurrentTraceModel.FilterObject.IsDisplayNodeId = isFilter;
                if (list == null)
                    list = new List<ushort>();
                list.Add(nodeId.Value);
                CurrentTraceModel.FilterObject.FilterNodeId = list.ToArray();
                CurrentTraceModel.FilterObject.IsEnabled = true;
                ZnifferService.RefreshZnifferFrames(CurrentTraceModel, cancellationToken);
            }
        }
    }
}
