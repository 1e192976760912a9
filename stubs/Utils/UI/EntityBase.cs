// Stand-in for the outside Utils library: EntityBase, the INotifyPropertyChanged base of view models.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Utils.UI
{
    public class EntityBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }

        /// <summary>Raises PropertyChanged for the property named by the lambda, e.g. Notify(() => IsSelected).</summary>
        protected void Notify<T>(Expression<Func<T>> property)
        {
            var member = property.Body as MemberExpression;
            if (member == null)
                throw new ArgumentException("The expression must name a property.", nameof(property));
            RaisePropertyChanged(member.Member.Name);
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
