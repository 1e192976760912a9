/*
 * Pairs a dialog's content object with optional DialogSettings; the one-argument constructor
 * chains through with null settings.
 */
using Utils.UI;

namespace ZWaveZnifferUI.Models
{
    public class DialogVMBase
    {
        public DialogVMBase(object content) : this(content, null) { }

        public DialogVMBase(object content, DialogSettings settings)
        {
            this.Content = content;
            this.Settings = settings;
        }

        public object Content { get; set; }
        public DialogSettings Settings { get; set; }

    }
}
