/*
 * Code-behind for a view that combines a grid of frames with tree views, adjusting how they handle
 * mouse input. A double click is resolved to the grid row under the pointer and its item cast to
 * NetRef. The tree views are kept from scrolling themselves: bring-into-view requests are
 * swallowed, and wheel input is re-raised on the tree so that it scrolls an enclosing container.
 */
using System.Data.Linq;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ZWaveZniffer;
using Utils;
using ZWave.Xml.Application;
using Clipboard = System.Windows.Clipboard;
using Color = System.Windows.Media.Color;
using DataGrid = System.Windows.Controls.DataGrid;
using DataGridRow = System.Windows.Controls.DataGridRow;
using DragDropEffects = System.Windows.DragDropEffects;
using DataObject = System.Windows.DataObject;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;
using MessageBox = System.Windows.MessageBox;
using DragDrop = System.Windows.DragDrop;
using ZWaveZnifferUI.ViewModels;
using Application = System.Windows.Application;
using Cursors = System.Windows.Input.Cursors;
using ZWave.CommandClasses;

namespace ZWaveZnifferUI.Views
{
    /// <summary>
    /// Interaction logic for ZnifferModelView.xaml
    /// </summary>
    public partial class ZnifferModelView : UserControl
    {
        public ZnifferModelView()
        {
            InitializeComponent();
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource == null) return;

            // ContainerFromElement walks up from the clicked element to its row container; clicks
            // on headers or empty space give null and return early.
            var row = ItemsControl.ContainerFromElement((DataGrid) sender, (DependencyObject) e.OriginalSource)
                          as DataGridRow;
            if (row == null) return;
            var item = row.Item as NetRef;
        }

        private void TreeView_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled stops ancestors from scrolling whenever a tree item is
            // selected or focused.
            e.Handled = true;
        }

        private void TreeView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Handling the preview keeps the tree's own ScrollViewer from scrolling; a fresh
            // bubbling MouseWheel raised on the TreeView itself reaches only its ancestors, so an
            // outer scroller moves instead.
            e.Handled = true;
            var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta) { RoutedEvent = MouseWheelEvent };
            ((TreeView)sender).RaiseEvent(eventArg);
        }
    }
}
