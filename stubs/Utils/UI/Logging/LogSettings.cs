// Stand-in for the outside Utils library: LogSettings of one log line.
using Utils.UI.Enums;

namespace Utils.UI.Logging
{
    public class LogSettings
    {
        public LogLevels Level { get; set; }
        /// <summary>Indentation for this line.</summary>
        public LogIndents IndentBefore { get; set; }
        /// <summary>Indentation for the lines that follow.</summary>
        public LogIndents IndentAfter { get; set; }
    }
}
