/*
 * Code-behind for a user control whose constructor only loads the XAML layout; all behaviour is
 * declared in the markup.
 */
using System.Windows;
using System.Windows.Controls;
using ZWaveZnifferUI.ViewModels;
using NetRef = Utils.NetRef;

namespace ZWaveZnifferUI.Views
{
    /// <summary>
    /// Interaction logic for SocketAddressView.xaml
    /// </summary>
    public partial class SocketAddressView : UserControl
    {
        public SocketAddressView()
        {
            InitializeComponent();
        }
    }
}
