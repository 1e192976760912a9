/*
 * Holds one column's caption, visibility and width, and each setter raises a change notification
 * through the inherited Notify, even when the value is unchanged, so a bound view follows every
 * edit. A column starts visible unless the three-argument constructor is given false.
 */
namespace ZWaveZniffer
{
    using Utils.UI;
    using ZWaveZniffer.Interfaces;

    public class Column : EntityBase, IColumn
    {
        private string _caption;

        private bool _isVisible;

        private double _width;

        public Column()
        {
            this.IsVisible = true;
        }

        public Column(string caption)
        {
            this.Caption = caption;
            this.IsVisible = true;
        }

        /// <summary>
        /// Chains to the caption constructor first, so Caption is set and notified before
        /// visibility and width are applied.
        /// </summary>
        public Column(string caption, bool isVisible, double width) : this(caption)
        {
            this.IsVisible = isVisible;
            this.Width = (int)width;
        }

        public string Caption
        {
            get => this._caption;

            set
            {
                this._caption = value;
                this.Notify(nameof(this.Caption));
            }
        }

        public bool IsVisible
        {
            get => this._isVisible;

            set
            {
                this._isVisible = value;
                this.Notify(nameof(this.IsVisible));
            }
        }

        public double Width
        {
            get => this._width;

            set
            {
                this._width = value;
                this.Notify(nameof(this.Width));
            }
        }
    }
}
