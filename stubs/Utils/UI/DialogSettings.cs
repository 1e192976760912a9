// Stand-in for the outside Utils library: DialogSettings, how a dialog window is shown.
namespace Utils.UI
{
    public class DialogSettings
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public bool IsModal { get; set; }
        public bool IsPopup { get; set; }
        public bool IsResizable { get; set; }
        public bool IsTopmost { get; set; }
    }
}
