/*
 * Shows the go-to-line dialog modally and, on confirmation, scans the listed frames for the first
 * whose stored item has that line number; a match becomes the trace's GoToItem, otherwise a
 * message names the missing line.
 */
using System.Linq;
using System.Threading;
using Utils.UI;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    /// <summary>
    /// Asks for a line number and moves the trace to the listed frame with that line.
    /// </summary>
    public class GoToCommand : CommandBaseEx
    {
        public GoToCommand(IZnifferService znifferService)
            : base(znifferService)
        {
        }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            // A cancelled dialog ends the command with nothing changed.
            if (ZnifferService.ShowDialog(ZnifferModel.GoToLineDialog, new DialogSettings { Title = "Go To Line", IsModal = true }))
            {
                int lineNo = ZnifferModel.GoToLineDialog.GoToValue;
                var traceModel = ZnifferModel.TraceModel;
                // Only listed frames are scanned, so a line hidden by the filter is reported
                // missing; a null list also leads to the message.
                var item = traceModel.ZnifferFrames?.FirstOrDefault(x => ZnifferService.InnerZnifferFrames.GetItem(x)?.LineNo == lineNo);
                if (item != null)
                {
                    traceModel.GoToItem = item;
                }
                else
                {
                    ZnifferService.ShowDialog(new MessageBoxViewModel { HasCancel = false }, new DialogSettings
                    {
                        Title = "Z-Wave Zniffer",
                        Description = string.Format("There is no element with Line Number = {0} in the trace", lineNo),
                        IsModal = true
                    });
                }
            }
        }
    }
}
