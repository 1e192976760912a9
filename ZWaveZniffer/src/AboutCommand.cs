/*
 * Builds a modal, OK-only message box with the program name and the executing assembly's version,
 * and shows it through the dialog delegate passed to the base at construction.
 */
using System;
using System.Reflection;
using System.Threading;
using Utils.UI;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    /// <summary>
    /// Shows the program name and version.
    /// </summary>
    public class AboutCommand : CommandContainerBase
    {
        public AboutCommand(IZnifferContainer container, Func<object, DialogSettings, bool> showDialog)
            : base(container, showDialog)
        {
        }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            // The delegate's return value is ignored, since the box offers no choice to act on.
            _showDialog(new MessageBoxViewModel { HasCancel = false }, new DialogSettings
            {
                Title = "About Z-Wave Zniffer",
                Description = "Z-Wave Zniffer" + Environment.NewLine + "Version " + Assembly.GetExecutingAssembly().GetName().Version,
                IsModal = true
            });
        }
    }
}
