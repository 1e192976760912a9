// Stand-in for the outside Utils library: LogLevels and LogIndents of the log service.
namespace Utils.UI.Enums
{
    public enum LogLevels
    {
        Info,
        Warning,
        Fail
    }

    /// <summary>Indentation of log lines, in levels.</summary>
    public enum LogIndents
    {
        None = 0,
        Level2 = 2
    }
}
