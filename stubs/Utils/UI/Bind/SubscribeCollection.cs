// Stand-in for the outside Utils library: ISubscribeCollection<T>, an observable list views bind to, and its factory.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Utils.UI.Bind
{
    public interface ISubscribeCollection<T> : IList<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
    }

    public interface ISubscribeCollectionFactory
    {
        ISubscribeCollection<T> Create<T>();
    }

    public class UCollectionFactory : ISubscribeCollectionFactory
    {
        public ISubscribeCollection<T> Create<T>()
        {
            return new SubscribeCollection<T>();
        }
    }

    public class SubscribeCollection<T> : ObservableCollection<T>, ISubscribeCollection<T>
    {
    }
}
