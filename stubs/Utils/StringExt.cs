// Stand-in for the outside Utils library: StringExt, debug and exception log lines (to System.Diagnostics.Trace).
using System.Diagnostics;
using System.Globalization;

namespace Utils
{
    public static class StringExt
    {
        /// <summary>Debug log line; the text is a format string only when arguments follow.</summary>
        public static void _DLOG(this string format, params object[] args)
        {
            Trace.WriteLine(Format(format, args), "DEBUG");
        }

        /// <summary>Exception log line.</summary>
        public static void _EXLOG(this string message, params object[] args)
        {
            Trace.WriteLine(Format(message, args), "EXCEPTION");
        }

        private static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
        }
    }
}
