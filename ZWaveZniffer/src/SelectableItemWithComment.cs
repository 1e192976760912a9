/*
 * Wraps an item with selection, enabled and comment state for list binding. Only Comment raises a
 * change notification, and ToString shows the comment in parentheses after the item.
 */
using Utils;
using Utils.UI;
using Utils.UI.Interfaces;

namespace ZWaveZniffer
{
    public class SelectableItemWithComment<T> : EntityBase, ISelectableItem<T>
    {

        private string _comment = "";

        public bool IsSelected
        {
            get;
            set;
        }

        public bool IsEnabled
        {
            get;
            set;
        }

        public T Item
        {
            get;
            set;
        }

        public SelectableItemWithComment()
        {
            this.Item = default(T);
        }

        public SelectableItemWithComment(T item)
            : this()
        {
            Item = item;
        }

        public string Comment
        {
            get { return _comment; }
            set { _comment = value; Notify("Comment"); }
        }

        public override string ToString()
        {
            string itemAsString = Item != null ? Item.ToString() : base.ToString();
            // Example: item 5 with the comment "note" gives "5 (note)", and an empty or null
            // comment gives "5". A null item falls back to base.ToString().
            return string.IsNullOrEmpty(Comment) ? itemAsString : $"{itemAsString} ({Comment})";
        }

        public void RefreshBinding()
        {
        }
    }
}
