/*
 * Dialog model holding the line number to jump to in GoToValue, which starts at zero and notifies
 * on every set. OkCommand has no can-execute predicate and only invokes Close, which the host must
 * assign.
 */
using System;
using Utils.UI;
using ZWaveZniffer;
using ZWaveZniffer.Interfaces;

namespace ZWaveZnifferUI.ViewModels
{
    using System.Runtime.CompilerServices;

    public class GoToLineViewModel : EntityBase, IDialogModel, IGoToLineModel
    {
        private int _goToValue;

        #region Implementation of IDialogModel

        public Action Close { get; set; }

        public CommandBase OkCommand { get; set; }

        public GoToLineViewModel()
        {
            this.OkCommand = new CommandBase((x, y) => this.Close(), null);
        }

        #endregion

        #region Implementation of IGoToLineModel

        public int GoToValue
        {
            get { return this._goToValue; }
            set
            {
                this._goToValue = value;
                this.RaisePropertyChanged("GoToValue");
            }
        }

        #endregion
    }
}
