// Stand-in for the outside Utils library: CommandLineParser, "-x value" / "--long value" options.
using System;
using System.Collections.Generic;

namespace Utils
{
    /// <summary>
    /// "-t FILE" and "--trace FILE" store FILE under "t" / "trace"; an option with no value after it stores "".
    /// A value with no option before it is stored under NULL_KEY (the first such value wins).
    /// Keys are matched without regard to case.
    /// </summary>
    public class CommandLineParser
    {
        public const string NullKey = "NULL_KEY";

        private readonly Dictionary<string, string> _arguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public CommandLineParser(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                var key = GetKey(args[i]);
                if (key == null)
                {
                    if (!_arguments.ContainsKey(NullKey))
                        _arguments[NullKey] = args[i];
                }
                else if (i + 1 < args.Length && GetKey(args[i + 1]) == null)
                {
                    _arguments[key] = args[++i];
                }
                else
                {
                    _arguments[key] = "";
                }
            }
        }

        public bool HasArgument(string key)
        {
            return _arguments.ContainsKey(key);
        }

        public string GetArgumentString(string key)
        {
            string value;
            return _arguments.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>The option name of "-x" or "--long", or null for a value.</summary>
        private static string GetKey(string arg)
        {
            if (arg.StartsWith("--") && arg.Length > 2)
                return arg.Substring(2);
            if (arg.StartsWith("-") && arg.Length > 1)
                return arg.Substring(1);
            return null;
        }
    }
}
