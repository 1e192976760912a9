// Stand-in for the outside Utils library: EventArgs<T> and EventDelegate<T>.
namespace Utils.Events
{
    public class EventArgs<T> : System.EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }

    public delegate void EventDelegate<T>(T args);
}
