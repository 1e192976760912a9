/*
 * Attached behavior that forwards a DataGrid's multi-selection to a bound ICommand. Setting Attach
 * to true subscribes to SelectionChanged and setting it to false unsubscribes; the command itself
 * is stored in OnSelectedItemsChangedCommand. On each change that leaves at least one selected
 * item, the command is executed with the grid's SelectedItems, while the private IsUpdating flag
 * is true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace ZWaveZnifferUI
{
    public static class DataGridBehavior
    {
        public static void SetAttach(DependencyObject dp, bool value)
        {
            dp.SetValue(AttachProperty, value);
        }

        public static bool GetAttach(DependencyObject dp)
        {
            return (bool)dp.GetValue(AttachProperty);
        }

        /// <summary>
        /// Holds the command to execute; it must be set on any grid whose Attach is true, because
        /// the selection handler calls it without a null check.
        /// </summary>
        public static readonly DependencyProperty OnSelectedItemsChangedCommandProperty =
            DependencyProperty.RegisterAttached("OnSelectedItemsChangedCommand", typeof(ICommand),
                typeof(DataGridBehavior),
                new FrameworkPropertyMetadata(null, OnOnSelectedItemsChangedCommandPropertyChanged));

        public static ICommand GetOnSelectedItemsChangedCommand(DependencyObject dp)
        {
            return (ICommand)dp.GetValue(OnSelectedItemsChangedCommandProperty);
        }

        public static void SetOnSelectedItemsChangedCommand(DependencyObject dp, ICommand value)
        {
            dp.SetValue(OnSelectedItemsChangedCommandProperty, value);
        }

        /// <summary>
        /// Defaults to false; its change callback adds or removes the SelectionChanged handler.
        /// </summary>
        public static readonly DependencyProperty AttachProperty =
            DependencyProperty.RegisterAttached("Attach", typeof(bool), typeof(DataGridBehavior),
                new PropertyMetadata(false, Attach));

        /// <summary>
        /// Private marker that is true only while the selection command is running.
        /// </summary>
        private static readonly DependencyProperty IsUpdatingProperty =
            DependencyProperty.RegisterAttached("IsUpdating", typeof(bool), typeof(DataGridBehavior));

        private static bool GetIsUpdating(DependencyObject dp)
        {
            return (bool)dp.GetValue(IsUpdatingProperty);
        }

        private static void SetIsUpdating(DependencyObject dp, bool value)
        {
            dp.SetValue(IsUpdatingProperty, value);
        }

        private static void Attach(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is DataGrid)
            {
                DataGrid dataGrid = (DataGrid)sender;

                // The handler is removed when the old value was true and added when the new value
                // is true, so toggling never subscribes it twice.
                if ((bool)e.OldValue)
                    dataGrid.SelectionChanged -= OnSelectedItemsChangedCommandChanged;

                if ((bool)e.NewValue)
                    dataGrid.SelectionChanged += OnSelectedItemsChangedCommandChanged;
            }
        }

        private static void OnOnSelectedItemsChangedCommandPropertyChanged(DependencyObject sender,
            DependencyPropertyChangedEventArgs e)
        {
            if (sender is DataGrid)
            {
                DataGrid dataGrid = (DataGrid)sender;
                bool isUpdating = GetIsUpdating(dataGrid);
            }
        }

        private static void OnSelectedItemsChangedCommandChanged(object sender, SelectionChangedEventArgs e)
        {
            var sd = sender as DataGrid;
            // A selection cleared to zero items does not execute the command.
            if (sd != null && sd.SelectedItems != null && sd.SelectedItems.Count > 0)
            {
                SetIsUpdating(sd, true);
                // The grid's SelectedItems collection itself is passed as the command parameter.
                GetOnSelectedItemsChangedCommand(sd).Execute(sd.SelectedItems);
                SetIsUpdating(sd, false);
            }
        }

    }
}
