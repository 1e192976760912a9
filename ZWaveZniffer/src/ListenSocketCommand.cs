/*
 * Derives from StartCommand, passing the container and the dialog callback on to it, and overrides
 * ExecuteInner with an empty body. Its protected CloseCurrentDataSource flag starts as false.
 */
using System;
using System.Threading;
using ZWave.ZnifferApplication;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    public class ListenSocketCommand : StartCommand
    {
        protected bool CloseCurrentDataSource = false;

        #region Ctors
        public ListenSocketCommand(IZnifferContainer container, Func<object, Utils.UI.DialogSettings, bool> showDialog)
            : base(container, showDialog)
        {
        }
        #endregion

        #region Overrides
        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {

        }
        #endregion
    }
}
