// Stand-in for the outside ZWave library: the sniffer's listen operation, which hands every captured DataItem to its callback.
namespace ZWave.ZnifferApplication.Operations
{
  public class ListenDataOperation
  {
    public delegate void DataItemCallbackDelegate(DataItem item);

    public ListenDataOperation(DataItemCallbackDelegate callback)
    {
      this.Callback = callback;
    }

    public DataItemCallbackDelegate Callback { get; private set; }
  }
}
