/*
 * Runs commands through a container's data source service, using the same busy and active-command
 * steps as the zniffer command base. The sealed ExecuteAction sets busy and the active command on
 * the data source model, runs ExecuteInner, then clears them again. It also holds an optional
 * dialog callback that subclasses can use to show dialogs.
 */
using System;
using System.Threading;
using Utils.UI;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    /// <seealso cref="ZWaveZniffer.CommandBase" />
    public class CommandContainerBase : CommandBase
    {
        /// <summary>
        /// Optional callback that shows a dialog for a view model with the given settings and
        /// returns its result. It is null when the one-argument constructor is used.
        /// </summary>
        protected Func<object, DialogSettings, bool> _showDialog;

        public IZnifferContainer Container
        {
            get;
            set;
        }

        public CommandContainerBase(IZnifferContainer container)
            : this(container, null)
        {

        }

        public CommandContainerBase(IZnifferContainer container, Func<object, DialogSettings, bool> showDialog)
            : base(null)
        {
            Container = container;
            _showDialog = showDialog;
        }

        public void SetBusy()
        {
            // Nothing happens when the container has no data source service.
            if (Container.DataSourceService != null)
            {
                SetActiveCommand(this);
                Container.DataSourceService.DataSourceModel.SetBusy(true);
            }
        }

        /// <summary>
        /// Null clears both the active and cancel commands. Otherwise a cancel command that calls
        /// Cancel is published only if the command reports it can cancel.
        /// </summary>
        private void SetActiveCommand(CommandBase command)
        {
            if (command != null)
            {
                Container.DataSourceService.DataSourceModel.ActiveCommand = command;
                if (command.CanCancel(null))
                {
                    Container.DataSourceService.DataSourceModel.CancelActiveCommand = new CommandBase(delegate (object x, CancellationToken y)
                    {
                        command.Cancel();
                    }, null);
                }
                else
                {
                    Container.DataSourceService.DataSourceModel.CancelActiveCommand = null;
                }
            }
            else
            {
                Container.DataSourceService.DataSourceModel.ActiveCommand = null;
                Container.DataSourceService.DataSourceModel.CancelActiveCommand = null;
            }
        }

        protected sealed override void ExecuteAction(object param, CancellationToken cancellationToken)
        {
            Container.DataSourceService.DataSourceModel.SetBusy(UseBackgroundThread);
            SetActiveCommand(this);

            ExecuteInner(param, cancellationToken);

            SetActiveCommand(null);
            // Busy is cleared afterwards only for background commands, matching the true set at
            // the start.
            if (UseBackgroundThread)
            {
                Container.DataSourceService.DataSourceModel.SetBusy(false);
            }
        }
    }
}
