namespace ZWaveZnifferUI.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for CaptureSettingsView.xaml
    /// </summary>
    public partial class CaptureSettingsView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML with the file, enable, size and duration fields.
        /// </summary>
        public CaptureSettingsView()
        {
            this.InitializeComponent();
        }
    }
}
