/*
 * Code-behind for a tab item whose header and content are defined in XAML; the constructor only
 * loads that markup.
 */
using System.Windows.Controls;
using ZWaveZnifferUI.ViewModels;

namespace ZWaveZnifferUI.Views
{
    /// <summary>
    /// Interaction logic for TraceTabItem.xaml
    /// </summary>
    public partial class TraceTabItem : TabItem
    {
        public TraceTabItem()
        
        {
            
            InitializeComponent();
            

            

        }

        
    }
}
