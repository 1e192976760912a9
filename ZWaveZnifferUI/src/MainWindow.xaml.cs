using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ZWaveZniffer;

namespace ZWaveZnifferUI
{
    public partial class MainWindow : Window
    {

        public MainWindow()
        {
            // Private framework field, looked up by reflection; if it is missing the alignment
            // override does nothing.
            FieldInfo menuDropAlignmentField = typeof(SystemParameters).GetField("_menuDropAlignment", BindingFlags.NonPublic | BindingFlags.Static);

            // Forces menus to drop left-aligned even on systems set for right-handed menu
            // alignment, and re-applies it whenever system parameters change.
            EnsureStandardPopupAlignment();
            SystemParameters.StaticPropertyChanged += SystemParameters_StaticPropertyChanged;

            void EnsureStandardPopupAlignment()
            {
                // [MSDN](https://msdn.microsoft.com/es-es/library/vstudio/system.windows.systemparameters.menudropalignment.aspx)
                // _menuDropAlignment field is set only in SystemParameters.SystemMetricsKey setter
                // but that is only called when a system parameter changes
                // so it's necessary to call it at startup and each time that gets changed
                if (SystemParameters.MenuDropAlignment && menuDropAlignmentField != null)
                    menuDropAlignmentField.SetValue(null, false);
            }

            void SystemParameters_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                EnsureStandardPopupAlignment();
            }
            InitializeComponent();
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

    }
}
