// Stand-in for the outside Utils library: ISelectableItem<T>, an item a list can select.
namespace Utils.UI.Interfaces
{
    public interface ISelectableItem<T>
    {
        T Item { get; set; }
        bool IsSelected { get; set; }
    }
}
