using System;
using Utils.UI;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    /// <summary>
    /// Message dialog; the text is the dialog settings' Description. OK closes the dialog as
    /// confirmed, and HasCancel offers a way to close it unconfirmed.
    /// </summary>
    public class MessageBoxViewModel : EntityBase, IDialogModel, IMessageBox
    {
        private bool _hasCancel = true;

        public Action Close { get; set; }

        public CommandBase OkCommand { get; set; }

        public MessageBoxViewModel()
        {
            OkCommand = new CommandBase((x, y) => this.Close(), null);
        }

        public bool HasCancel
        {
            get { return _hasCancel; }
            set
            {
                _hasCancel = value;
                Notify("HasCancel");
            }
        }
    }
}
