/*
 * Base for commands that act on a data source service. Its sealed ExecuteAction sets the data
 * source model busy for background commands and publishes the command as active, adding a cancel
 * command when it can cancel. It then runs the subclass's ExecuteInner and clears the active
 * command and the busy state.
 */
using System.Threading;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    /// <seealso cref="ZWaveZniffer.CommandBase" />
    public class CommandDataSourceBase : CommandBase
    {
        public IDataSourceService DataSourceService
        {
            get;
            set;
        }

        /// <summary>
        /// The model is read through the service on each access, so it follows a replaced service.
        /// Reading it while the service is null throws.
        /// </summary>
        public IDataSourceModel DataSourceModel
        {
            get
            {
                return DataSourceService.DataSourceModel;
            }
        }

        public CommandDataSourceBase(IDataSourceService dataSourceService)
            : base(null)
        {
            DataSourceService = dataSourceService;
        }

        public void SetBusy()
        {
            // With no service, SetBusy neither marks the model busy nor sets the active command.
            if (DataSourceService != null)
            {
                SetActiveCommand(this);
                DataSourceModel.SetBusy(true);
            }
        }

        /// <summary>
        /// Null clears both the active and cancel commands. Otherwise a cancel command calling
        /// Cancel is set only when the command can cancel.
        /// </summary>
        private void SetActiveCommand(CommandBase command)
        {
            if (command != null)
            {
                DataSourceModel.ActiveCommand = command;
                if (command.CanCancel(null))
                {
                    DataSourceModel.CancelActiveCommand = new CommandBase(delegate (object x, CancellationToken y)
                    {
                        command.Cancel();
                    }, null);
                }
                else
                {
                    DataSourceModel.CancelActiveCommand = null;
                }
            }
            else
            {
                DataSourceModel.ActiveCommand = null;
                DataSourceModel.CancelActiveCommand = null;
            }
        }

        protected sealed override void ExecuteAction(object param, CancellationToken cancellationToken)
        {
            DataSourceModel.SetBusy(UseBackgroundThread);
            SetActiveCommand(this);

            ExecuteInner(param, cancellationToken);

            SetActiveCommand(null);
            if (UseBackgroundThread)
            {
                DataSourceModel.SetBusy(false);
            }
        }
    }
}
