/*
 * Dialog model for typing a port by hand. OkCommand's can-execute predicate runs the entered text
 * through the IP-address-with-optional-port validation rule under the current culture and compares
 * the result with ValidationResult.ValidResult. Running the command only invokes Close, which the
 * dialog host must assign first.
 */
namespace ZWaveZnifferUI.ViewModels
{
    using System;
    using System.Globalization;
    using System.Windows.Controls;
    using Utils.UI;
    using ZWaveZniffer;
    using ZWaveZniffer.Interfaces;

    public class AddPortManuallyViewModel : EntityBase, IDialogModel
    {
        private string _manuallyAddedPort;
        private ValidationRule ipAddressOptionalPortValidationRule = new IPAddressOptionalPortValidationRule();

        public AddPortManuallyViewModel()
        {
            this.OkCommand = new CommandBase(
                (x, y) => this.Close(),
                p => this.ipAddressOptionalPortValidationRule.Validate(this.ManuallyAddedPort, CultureInfo.CurrentCulture) ==
                     ValidationResult.ValidResult);
        }

        public string ManuallyAddedPort
        {
            get { return this._manuallyAddedPort; }
            set
            {
                this._manuallyAddedPort = value;
                this.Notify(nameof(this.ManuallyAddedPort));
            }
        }

        public Action Close { get; set; }

        public CommandBase OkCommand { get; set; }
    }
}
