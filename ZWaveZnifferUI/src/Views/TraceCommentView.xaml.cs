/*
 * Code-behind for the trace comment view; it only loads its markup through InitializeComponent.
 */
namespace ZWaveZnifferUI.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using ZWaveZniffer.Interfaces;
   
    /// <summary>
    /// Interaction logic for TraceCommentView.xaml
    /// </summary>
    public partial class TraceCommentView : UserControl
    {
        public TraceCommentView()
        {
            this.InitializeComponent();
        }
    }
}
