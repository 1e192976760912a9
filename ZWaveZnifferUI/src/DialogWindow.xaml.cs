using System.Windows;

namespace ZWaveZnifferUI
{
    /// <summary>
    /// Dialog frame for every dialog model: its DataContext is a DialogVMBase, whose Content is
    /// shown through the view templated for the model's type.
    /// </summary>
    public partial class DialogWindow : Window
    {
        public DialogWindow()
        {
            InitializeComponent();
        }
    }
}
