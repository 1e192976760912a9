/*
 * Lets the user edit the trace's comment in a modal dialog prefilled with the comment from the
 * storage header. The header is updated only when the dialog returns true.
 */
using System.Threading;
using Utils.UI;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    /// <summary>
    /// Trace Comment
    /// </summary>
    /// <seealso cref="ZWaveZniffer.CommandBaseEx" />
    public class CommentCommand : CommandBaseEx
    {
        public CommentCommand(IZnifferService znifferService)
            : base(znifferService)
        {
            // Disabled while the document is in the Started state.
            SetCanExecute(param => ZnifferModel.State != AppDocumentStates.Started);
        }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            TraceCommentViewModel traceCommentViewModel = new TraceCommentViewModel();
            traceCommentViewModel.Text = ZnifferModel.StorageHeader.Comment;
            bool? result = ZnifferService.ShowDialog(traceCommentViewModel, new DialogSettings
            {
                Title = "Trace Comment",
                Description = "Would you like to add a comment to the trace (up to 250 symbols).",
                IsModal = true,
            });

            // A cancelled or closed dialog gives false or null, and either one keeps the old
            // comment.
            if (result == true)
            {
                ZnifferModel.StorageHeader.Comment = traceCommentViewModel.Text;
            }
        }
    }
}
