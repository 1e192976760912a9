// Stand-in for the outside Utils library: IDataSource, a port, socket or file that frames come from.
namespace Utils
{
    public interface IDataSource
    {
        string SourceId { get; }
        string SourceName { get; }
        string Version { get; set; }
    }
}
