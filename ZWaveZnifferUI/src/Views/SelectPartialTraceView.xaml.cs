/*
 * Code-behind for a user control that only builds its XAML-defined layout; everything else comes
 * from bindings to its data context.
 */
using System.Windows;
using System.Windows.Controls;
using ZWaveZnifferUI.ViewModels;
using NetRef = Utils.NetRef;

namespace ZWaveZnifferUI.Views
{
    /// <summary>
    /// Interaction logic for SelectPartialTraceView.xaml
    /// </summary>
    public partial class SelectPartialTraceView : UserControl
    {
        public SelectPartialTraceView()
        {
            InitializeComponent();
        }
    }
}
