/*
 * Code-behind for the go-to-line view. Besides loading its markup, it selects all text in a text
 * box when the box gains focus, so typing replaces the current value.
 */
namespace ZWaveZnifferUI.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using ZWaveZniffer.Interfaces;

    /// <summary>
    /// Interaction logic for GoToLine.xaml
    /// </summary>
    public partial class GoToLineView : UserControl
    {
        public GoToLineView()
        {
            this.InitializeComponent();
        }

        private void ValueTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Senders that are not a TextBox are ignored.
            if (sender is TextBox textBox)
            {
                textBox.SelectAll();
            }
        }
    }
}
