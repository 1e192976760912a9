/*
 * Holds the display settings of the frame information panel as bindable properties. Every setter
 * stores its value and raises a change notification, even when the value is the same. The vertical
 * flag is derived and reads true only while the panel is also visible. FillFrom copies all six
 * values from another instance through the same setters, so bound views update.
 */
using Utils;
using Utils.UI;

namespace ZWaveZniffer
{
    public class FrameInfoSettings : EntityBase
    {
        public bool IsHeaderVisible
        {
            get { return this._isHeaderVisible; }
            set
            {
                this._isHeaderVisible = value;
                RaisePropertyChanged("IsHeaderVisible");
            }
        }
        public bool IsAllVersionsVisible
        {
            get { return this._isAllVersionsVisible; }
            set
            {
                this._isAllVersionsVisible = value;
                RaisePropertyChanged("IsAllVersionsVisible");
            }
        }
        /// <summary>
        /// Changing visibility also changes what IsVerticalVisible returns, so both names are
        /// notified.
        /// </summary>
        public bool IsVisible
        {
            get { return this._isVisible; }
            set
            {
                this._isVisible = value;
                RaisePropertyChanged("IsVisible");
                RaisePropertyChanged("IsVerticalVisible");
            }
        }
        public bool IsVerticalVisible
        {
            // Example: with _isVisible false and _isVerticalVisible true this reads false, and
            // making the panel visible again restores true without touching the stored flag.
            get { return (this._isVisible && this._isVerticalVisible); }
            set
            {
                this._isVerticalVisible = value;
                RaisePropertyChanged("IsVerticalVisible");
            }
        }
        public int Height
        {
            get { return this._height; }
            set
            {
                this._height = value;
                RaisePropertyChanged("Height");
            }
        }
        public int Width
        {
            get { return this._width; }
            set
            {
                this._width = value;
                RaisePropertyChanged("Width");
            }
        }
        /// <summary>
        /// Defaults: the panel, the header and all versions are shown, the vertical layout is off,
        /// and the size is 200 high and 300 wide.
        /// </summary>
        private bool _isHeaderVisible = true;
        private bool _isAllVersionsVisible = true;
        private bool _isVerticalVisible = false;
        private bool _isVisible = true;
        private int _height = 200;
        private int _width = 300;

        public void FillFrom(FrameInfoSettings src)
        {
            this.Height = src.Height;
            // This copies the source's combined value, so a hidden source clears this instance's
            // stored vertical flag even when the source's own flag was set.
            this.IsVerticalVisible = src.IsVerticalVisible;
            this.IsVisible = src.IsVisible;
            this.IsHeaderVisible = src.IsHeaderVisible;
            this.IsAllVersionsVisible = src.IsAllVersionsVisible;
            this.Width = src.Width;
        }
    }
}
