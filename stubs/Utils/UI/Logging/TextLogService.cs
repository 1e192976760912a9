// Stand-in for the outside Utils library: a log service that writes indented lines to a TextWriter.
using System;
using System.IO;
using Utils.UI.Enums;
using Utils.UI.Interfaces;

namespace Utils.UI.Logging
{
    public class TextLogService : ILogService
    {
        private readonly TextWriter _writer;
        private LogIndents _indent = LogIndents.None;

        public TextLogService()
            : this(Console.Out)
        {
        }

        public TextLogService(TextWriter writer)
        {
            _writer = writer;
        }

        public void Log(string text)
        {
            Write(LogLevels.Info, _indent, text);
        }

        /// <summary>Writes the line at IndentBefore; the lines after it use IndentAfter.</summary>
        public void Log(string text, LogSettings settings)
        {
            Write(settings.Level, settings.IndentBefore, text);
            _indent = settings.IndentAfter;
        }

        public void LogFail(string text)
        {
            Write(LogLevels.Fail, _indent, text);
        }

        public void LogWarning(string text)
        {
            Write(LogLevels.Warning, _indent, text);
        }

        private void Write(LogLevels level, LogIndents indent, string text)
        {
            var prefix = level == LogLevels.Info ? "" : level.ToString().ToUpperInvariant() + ": ";
            lock (_writer)
            {
                _writer.WriteLine(new string(' ', 2 * (int)indent) + prefix + text);
                _writer.Flush();
            }
        }
    }
}
