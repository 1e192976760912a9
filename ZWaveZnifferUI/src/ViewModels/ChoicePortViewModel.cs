/*
 * Dialog model that lists data sources in Ports and holds the chosen serial port in SelectedPort.
 * OkCommand only invokes Close, which the host must assign.
 */
namespace ZWaveZnifferUI.ViewModels
{
    using System;
    using System.Collections.Generic;
    using Utils;
    using Utils.UI;
    using ZWave.Layers;
    using ZWaveZniffer;
    using ZWaveZniffer.Interfaces;

    public class ChoicePortViewModel : EntityBase, IDialogModel
    {
        private SerialPortDataSource _selectedPort;

        public IEnumerable<IDataSource> Ports { get; set; }

        public SerialPortDataSource SelectedPort
        {
            get { return this._selectedPort; }
            set
            {
                this._selectedPort = value;
                // The notification passes a literal property name, so renaming the property also
                // means editing this string.
                this.RaisePropertyChanged("SelectedPort");
            }
        }

        public Action Close { get; set; }

        public CommandBase OkCommand { get; set; }

        public ChoicePortViewModel()
        {
            this.OkCommand = new CommandBase((x, y) => this.Close(), null);
        }
    }
}
