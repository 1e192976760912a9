/*
 * Base for commands that work on the zniffer service. Its sealed ExecuteAction marks the service
 * busy, records the command as the model's active command, runs the subclass's ExecuteInner, and
 * then clears the active command. A cancel command is published next to the active one whenever
 * the command reports it can cancel. Subclasses override ExecuteInner and set UseBackgroundThread.
 */
using System.Threading;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    /// <seealso cref="ZWaveZniffer.CommandBase" />
    public class CommandBaseEx : CommandBase
    {
        public IZnifferService ZnifferService
        {
            get;
            set;
        }

        public IZnifferModel ZnifferModel
        {
            get
            {
                return ZnifferService.ZnifferModel;
            }
        }

        /// <summary>
        /// The base gets a null action, because the work comes from ExecuteInner through the sealed
        /// ExecuteAction.
        /// </summary>
        public CommandBaseEx(IZnifferService znifferService) : base(null)
        {
            ZnifferService = znifferService;
        }

        public void SetBusy()
        {
            if (ZnifferService.ZnifferModel != null)
            {
                SetActiveCommand(this);
                ZnifferService.SetBusy(true);
            }
        }

        /// <summary>
        /// Null clears both the active and cancel commands. Otherwise the cancel command wraps a
        /// call to this command's Cancel, and it is null when the command can't be cancelled.
        /// </summary>
        private void SetActiveCommand(CommandBase command)
        {
            if (command != null)
            {
                ZnifferService.ZnifferModel.ActiveCommand = command;
                if (command.CanCancel(null))
                {
                    ZnifferService.ZnifferModel.CancelActiveCommand = new CommandBase(delegate (object x, CancellationToken y)
                    {
                        command.Cancel();
                    }, null);
                }
                else
                {
                    ZnifferService.ZnifferModel.CancelActiveCommand = null;
                }
            }
            else
            {
                ZnifferService.ZnifferModel.ActiveCommand = null;
                ZnifferService.ZnifferModel.CancelActiveCommand = null;
            }
        }

        protected sealed override void ExecuteAction(object param, CancellationToken cancellationToken)
        {
            // Busy becomes true only for background commands; commands run on the calling thread
            // pass false.
            ZnifferService.SetBusy(UseBackgroundThread);
            SetActiveCommand(this);

            ExecuteInner(param, cancellationToken);

            SetActiveCommand(null);
            // Only background commands reset busy afterwards, matching the true set at the start.
            if (UseBackgroundThread)
            {
                ZnifferService.SetBusy(false);
            }
        }
    }
}
