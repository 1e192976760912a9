/*
 * Code-behind for a user control showing trace content; the constructor only loads its XAML
 * layout.
 */
using System.Windows.Controls;
using ZWaveZnifferUI.ViewModels;

namespace ZWaveZnifferUI.Views
{
	/// <summary>
	/// Interaction logic for TraceWindow.xaml
	/// </summary>
    public partial class TraceWindow : UserControl
	{
        public TraceWindow()
        {
            this.InitializeComponent();

             


        }
        
	}
}
