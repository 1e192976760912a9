/*
 * Hosts the trace grid DataGrid1 and drives it from a TraceViewModel. When the DataContext becomes
 * one, the control subscribes to its PropertyChanged and turns property names such as ScrollToEnd,
 * GoToItem or IsAutoSizeColumns into scrolling, row selection, column sizing or item refreshes on
 * the grid. Select All on the grid goes through a handler that refuses more than 100,000 displayed
 * rows. The rest is visual-tree plumbing: a cached ScrollViewer for scrolling to the end, lazily
 * cached scroll hosts found by walking up from the rows panel, and static helpers that search
 * templated parents, visual parents or descendants.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Utils;
using ZWave.Xml.Application;
using ZWaveZnifferUI.ViewModels;
using Cursors = System.Windows.Input.Cursors;
using DataGrid = System.Windows.Controls.DataGrid;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;
using TextBox = System.Windows.Controls.TextBox;

namespace ZWaveZnifferUI.Views
{
    /// <summary>
    /// Interaction logic for TraceControl.xaml
    /// </summary>
    public partial class TraceControl : UserControl
    {

        /// <summary>
        /// Exposes the built-in Select All command for XAML; the constructor binds it on DataGrid1
        /// to OnSelectAll so the row cap is applied.
        /// </summary>
        public static RoutedUICommand SelectAllCommand { get { return ApplicationCommands.SelectAll; } }
        /// <summary>
        /// Set from the DataContext when it becomes a TraceViewModel; ScrollToEnd, ScrollToInternal
        /// and GoToFrame dereference it, so they rely on one having been assigned.
        /// </summary>
        private TraceViewModel _tvm;
       

        public TraceControl()
        {
            InitializeComponent();

            var commandBinding = new CommandBinding(SelectAllCommand, OnSelectAll);
            DataGrid1.CommandBindings.Add(commandBinding);

            // Hooking DataContextChanged is how the control finds its view model and attaches
            // TVM_PropertyChanged, which raises all the grid actions below.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(TraceControl_DataContextChanged);

        }

       
        /// <summary>
        /// Cached after the first successful lookup; while GetScroller still returns null, for
        /// instance before the grid template is applied, every call retries it.
        /// </summary>
        private ScrollViewer scroller;
        /// <summary>
        /// Scrolls the grid to its last row and then selects AutoSelectedItem when the view model
        /// has one; if no ScrollViewer can be found, nothing happens at all.
        /// </summary>
        public void ScrollToEnd()
        {
            if (scroller == null) scroller = GetScroller();
            if (scroller != null)
            {
                scroller.ScrollToEnd();

                if (_tvm.AutoSelectedItem != null)
                {
                    DataGrid1.SelectedItem = _tvm.AutoSelectedItem;
                }
                
            }
        }

        /// <summary>
        /// Relies on the grid template's first visual child being a Border whose first child is the
        /// ScrollViewer; any other shape, or an empty tree, yields null.
        /// </summary>
        private ScrollViewer GetScroller()
        {
            ScrollViewer viewer = null;

            if (VisualTreeHelper.GetChildrenCount(DataGrid1) != 0)
            {
                var border = VisualTreeHelper.GetChild(DataGrid1, 0) as Border;
                if (border != null && VisualTreeHelper.GetChildrenCount(border) != 0)
                {
                    viewer = VisualTreeHelper.GetChild(border, 0) as ScrollViewer;
                }
            }
            return viewer;
        }

      
        #region "Text search"

        /// <summary>
        /// Assigned by dataGridItemsHost_Loaded or the InternalItemsHost setter; the two caches
        /// below are filled from it on demand.
        /// </summary>
        private Panel _internalItemsHost;          // cached protected ItemsHost 
        private ScrollViewer _internalScrollHost;  // cached internal ScrollHost
        private ScrollContentPresenter _internalScrollContentPresenter; // cached ScrollContentPresenter


        #region Public Properties

        internal Panel InternalItemsHost
        {
            get { return _internalItemsHost; }
            set
            {
                // Only a changed host triggers a lookup; assigning the same panel again does
                // nothing.
                if (!Equals(_internalItemsHost, value))
                {
                    _internalItemsHost = value;
                    if (null != _internalItemsHost)
                        EnsureInternalScrollControls();
                }
            }
        }

        internal ScrollViewer InternalScrollHost
        {
            get
            {
                // The lookup happens lazily on read, so it also covers a host that was stored
                // directly in the field, bypassing the setter.
                EnsureInternalScrollControls();
                return _internalScrollHost;
            }
        }

        internal ScrollContentPresenter InternalScrollContentPresenter
        {
            get
            {
                EnsureInternalScrollControls();
                return _internalScrollContentPresenter;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Each cache is filled only while it is still null and an items host is known; a failed
        /// lookup leaves it null, so the next access searches again.
        /// </summary>
        private void EnsureInternalScrollControls()
        {
            // Cache internal ScrollContentPresenter
            if (null == _internalScrollContentPresenter && null != _internalItemsHost)
                _internalScrollContentPresenter = FindVisualParent<ScrollContentPresenter>(_internalItemsHost);

            // Cache internal ScrollHost
            if (null == _internalScrollHost && null != _internalItemsHost)
                _internalScrollHost = FindVisualParent<ScrollViewer>(_internalItemsHost);
        }

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Search up the templated parent chain to find a parent control
        /// of the specified type
        /// </summary>
        /// <param name="element">Starting point of the search</param>
        public static T FindParent<T>(FrameworkElement element) where T : FrameworkElement
        {
            // The search starts at the element's TemplatedParent, so the element itself is never
            // returned even if it already has type T.
            var parent = element.TemplatedParent as FrameworkElement;
            while (parent != null)
            {
                T correctlyTyped = parent as T;
                if (correctlyTyped != null) return correctlyTyped;
                parent = parent.TemplatedParent as FrameworkElement;
            }
            return null;
        }

        /// <summary>
        /// Search up the visual tree to find a parent control
        /// of the specified type
        /// </summary>
        /// <param name="element">Starting point of the search</param>
        public static T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            // The element itself is tested first, so an element that is already a T comes back
            // unchanged.
            var parent = element;
            while (parent != null)
            {
                T correctlyTyped = parent as T;
                if (correctlyTyped != null) return correctlyTyped;
                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }
            return null;
        }

        /// <summary>
        /// Recursively search the visual tree from the specified
        /// element (including) that returns true when an element
        /// has keyboard focus and is an keyboard navigation tab 
        /// (i.e. actual control with which the user is currently
        /// interacting).
        /// </summary>
        public static bool TreeHasFocusAndTabStop(DependencyObject element)
        {
            if (element == null)
                return false;

            var uie = element as UIElement;
            if (uie != null)
            {
                // The test is Focusable together with IsTabStop; whether the element currently
                // holds keyboard focus is not checked here.
                if (uie.Focusable && KeyboardNavigation.GetIsTabStop(uie))
                    return true;
            }
            else
            {
                // A ContentElement is checked only when the element is not a UIElement.
                var contentElement = element as ContentElement;
                if (contentElement != null)
                {
                    if (contentElement.Focusable && KeyboardNavigation.GetIsTabStop(contentElement))
                        return true;
                }
            }

            // Depth-first search over visual children that stops at the first match and returns
            // false once the whole subtree has been scanned.
            int childrenCount = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < childrenCount; i++)
            {
                if (TreeHasFocusAndTabStop(VisualTreeHelper.GetChild(element, i)))
                    return true;
            }

            return false;
        }

        #endregion
        #endregion

        private void OnSelectAll(object sender, ExecutedRoutedEventArgs e)
        {
            if (_tvm != null)
            {
                // Items.Count is the number of displayed rows, so filtering lowers it; exactly
                // 100,000 rows are still selected, while 100,001 show the warning and select
                // nothing.
                if (DataGrid1.Items.Count > 100000)
                {
                    MessageBox.Show("Select All cancelled. You can not select more than 100,000 frames. Try to filter the trace to reduce the number of displayed frames", "Z-Wave Zniffer", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                DataGrid1.SelectAll();    
            }
        }

        void TraceControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The handler is removed from the cached view model before a new one is attached, so a
            // replaced model no longer drives this grid; a non-TraceViewModel DataContext leaves
            // _tvm as it was.
            if (e.OldValue is TraceViewModel && _tvm != null)
            {
                _tvm.PropertyChanged -= TVM_PropertyChanged;
            }
            var tvm = e.NewValue as TraceViewModel;
            if (tvm != null)
            {
                _tvm = tvm;

                _tvm.PropertyChanged += TVM_PropertyChanged;
            }

        }

        private void TVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Matched by property-name string, so these names must equal what the view model
            // raises; other names are ignored.
            switch (e.PropertyName)
            {
                case "ScrollToItem":
                {
                    ScrollToInternal();
                    break;
                }
                case "ScrollToEnd":
                {
                    ScrollToEnd();
                    break;
                }
                case "GoToItem":
                {
                    GoToFrame(_tvm.GoToItem);
                    break;
                }
                case "IsAutoSizeColumns":
                {
                    AutoSizeColumns();
                    break;
                }
                case "HighlightModel":
                {
                    // Rows are styled once; a changed highlight (raised from any thread) restyles
                    // the shown rows.
                    Dispatcher.BeginInvoke((Action)(() => DataGrid1.Items.Refresh()));
                    break;
                }
            }
        }

        /// <summary>
        /// Sizes the visible columns other than "Hex Data" to their content, then freezes every
        /// column at the measured pixel width, so later rows do not resize them.
        /// </summary>
        private void AutoSizeColumns()
        {
            // The converter stays off while widths are Auto and is turned back on before the fixed
            // widths are written.
            IntToDataGridLengthConverter.IsEnabled = false;
            foreach (var column in DataGrid1.Columns)
            {
                if (column.Visibility == Visibility.Visible && !column.Header.Equals("Hex Data"))
                {
                    column.Width = DataGridLength.Auto;
                }
            }
            // Forces a measure pass so that ActualWidth reflects the Auto sizing before it is read
            // below.
            DataGrid1.UpdateLayout();
            IntToDataGridLengthConverter.IsEnabled = true;
            foreach (var column in DataGrid1.Columns)
            {
                // Applies to all columns, hidden ones and "Hex Data" included, replacing their
                // widths with the plain pixel value of ActualWidth.
                column.Width = column.ActualWidth;
            }
        }

        private void ScrollToInternal()
        {
            if (DataGrid1.Items.Count > 0)
            {
                // Layout is brought up to date first so ScrollIntoView works on current
                // containers; the call is skipped for an empty grid or a null target.
                DataGrid1.UpdateLayout();
                if (_tvm.ScrollToItem != null)
                {
                    DataGrid1.ScrollIntoView(_tvm.ScrollToItem);
                }
            }
        }

        /// <summary>
        /// Brings a frame into view and makes it the only selected row; a null item instead
        /// refreshes the grid's items view.
        /// </summary>
        private void GoToFrame(IntRef item)
        {
            if (item != null)
            {
                try
                {
                     // Dispatcher.Invoke runs the block synchronously on the UI thread, so the
                     // exceptions caught below come from inside it.
                     Dispatcher.Invoke(() =>
                        {
                                DataGrid1.UpdateLayout();
                                DataGrid1.ScrollIntoView(item);
                                // A second layout pass realizes the row scrolled into view so
                                // ContainerFromItem can return it; without it the container may
                                // still be null.
                                DataGrid1.UpdateLayout();

                                var dgr =
                                (DataGridRow)
                                 DataGrid1.ItemContainerGenerator.ContainerFromItem(_tvm.GoToItem);


                                // If the row has no container, nothing is focused or selected.
                                if (dgr != null)
                                {
                                    dgr.MoveFocus(
                                        new TraversalRequest(FocusNavigationDirection.Next));

                                    // Clearing the selection first means that after a jump only
                                    // the target row stays selected.
                                    DataGrid1.UnselectAll();
                                    dgr.IsSelected = true;
                                }

                     });
                }
                catch (ArgumentOutOfRangeException)
                {
                    // Both exception types lead to the same message, which names the value of
                    // GoToItem.
                    MessageBox.Show(Tools.FormatStr("There is no element with Line Number = {0} in the trace", _tvm.GoToItem));
                }
                catch (InvalidOperationException)
                {
                    MessageBox.Show(Tools.FormatStr("There is no element with Line Number = {0} in the trace", _tvm.GoToItem));
                }
            }
            else
            {
                DataGrid1.Items.Refresh();
            }
        }

        private void dataGridItemsHost_Loaded(object sender, RoutedEventArgs e)
        {
            // Writes the field directly rather than through the setter, so scroll-host lookup
            // waits until InternalScrollHost or InternalScrollContentPresenter is read.
            _internalItemsHost = sender as Panel;
        }

        private void Popup_Opened(object sender, System.EventArgs e)
        {
            // Moves keyboard focus to the control itself when the popup opens.
            this.Focus();
        }
    }
}
