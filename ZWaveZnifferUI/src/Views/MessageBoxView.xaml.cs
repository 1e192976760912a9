/*
 * Code-behind for a user control whose content comes entirely from its XAML, loaded by the
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZWaveZnifferUI.Views
{
   
    /// <summary>
    /// Interaction logic for MessageBoxView.xaml
    /// </summary>
    public partial class MessageBoxView : UserControl
    {
        public MessageBoxView()
        {
            InitializeComponent();
        }
        

    }
}
