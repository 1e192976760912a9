/*
 * Runs one confirm-then-clear step on the shared container, showing its prompt through the dialog
 * callback passed to the constructor.
 */
using System;
using System.Linq;
using System.Threading;
using Utils.UI;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    /// <summary>
    /// Closes every open document, after asking when one holds unsaved data.
    /// </summary>
    public class NewCommand : CommandContainerBase
    {
        public NewCommand(IZnifferContainer container, Func<object, DialogSettings, bool> showDialog)
            : base(container, showDialog)
        {
        }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            // Any stops at the first document with unsaved data, so one prompt covers all of them;
            // with no open documents the container is cleared without asking.
            if (Container.GetKeys().Any(key => Container.Get(key).ZnifferModel.HasUnsavedData))
            {
                // A false result from the dialog callback leaves every document open.
                if (!_showDialog(new MessageBoxViewModel { HasCancel = true }, new DialogSettings
                {
                    Title = "Z-Wave Zniffer",
                    Description = "The current log has not been saved." + Environment.NewLine + "Are you sure you want to clear the current log?",
                    IsModal = true
                }))
                    return;
            }
            // Reached only when nothing was unsaved or the prompt returned true.
            Container.Clear();
        }
    }
}
