/*
 * Describes a bindable tab whose setters each raise PropertyChanged, even when the value is
 * unchanged. Height reads as zero while the tab is hidden.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ZWaveZniffer
{
    public class TabbedModelObject : INotifyPropertyChanged
    {
        /// <summary>
        /// The stored height, 200 by default, is kept while the tab is hidden and returned again
        /// once IsVisible is true.
        /// </summary>
        private int _height = 200;
        private string _name;
        private bool _isVisible;
        private int _selectedIndex;
        private ObservableCollection<object> _items = new ObservableCollection<object>();

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                RaisePropertyChanged("IsVisible");
                // Height and Width are raised as well, because a visibility change alters the size
                // a listener should use; Height's getter returns 0 while the tab is hidden.
                RaisePropertyChanged("Height");
                RaisePropertyChanged("Width");
            }
        }

        public int Height
        {
            get
            {
                if (IsVisible)
                {
                    return _height;
                }

                return 0;
            }
            set
            {
                _height = value;
                RaisePropertyChanged("Height");
            }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                _selectedIndex = value;
                RaisePropertyChanged("SelectedIndex");
            }
        }

        public ObservableCollection<object> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                RaisePropertyChanged("Items");
            }
        }

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot leave a null delegate to invoke.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
