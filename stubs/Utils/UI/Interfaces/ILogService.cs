// Stand-in for the outside Utils library: ILogService, the progress log of long operations.
using Utils.UI.Logging;

namespace Utils.UI.Interfaces
{
    public interface ILogService
    {
        void Log(string text);
        void Log(string text, LogSettings settings);
        void LogFail(string text);
        void LogWarning(string text);
    }
}
