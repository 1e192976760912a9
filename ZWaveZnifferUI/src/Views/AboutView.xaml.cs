namespace ZWaveZnifferUI.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; the layout is an empty grid.
        /// </summary>
        public AboutView()
        {
            this.InitializeComponent();
        }
    }
}
