/*
 * Turns the console's argument array into a map from option to value, and checks each value before
 * the capture starts. ParseAndValidateCommandLineArgs first walks the arguments, matching each
 * dash-prefixed one against CommandsList through IsCommandKeyValid and pairing the next plain
 * argument with it as its value. It then runs each option's predicates from its wrapper. A help
 * flag, an unknown option, or a missing or failing value each ends in an empty map, which callers
 * get instead of an error. The frequency check reads the static FrameDefinition, so that property
 * must be set before parsing.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using ZWave.Xml.FrameHeader;
using ZWaveZniffer.Services;

namespace ZWaveZniffer
{
    public static class CommandLineValidationHelper
    {
        /// <summary>
        /// Environment.Version is the version of the .NET runtime the program runs on.
        /// </summary>
        public static string VersionLine => "Z-Wave Zniffer " + Environment.Version + "console";

        public static void ShowUsage()
        {
            Console.WriteLine("\r\n" + VersionLine +
                              "\r\nOptions:\r\n\r\n-s|--source         Serial Port name.\r\n-f|--frequency      Radio Frequency (EU,US,etc..).\r\n-b|--baudrate       Baud Rate\r\n-v|--version        Display Z-Wave Zniffer version\r\n-h|--help           Show help.");
        }

        /// <summary>
        /// Returns an empty dictionary for every failure, so a non-empty result means every option
        /// with predicates passed them. Example: -s COM3 --frequency eu gives {Source: COM3,
        /// Frequency: eu} when COM3 is a present port and eu names a known frequency in any letter
        /// case.
        /// </summary>
        public static Dictionary<ConsoleCommands, string> ParseAndValidateCommandLineArgs(string[] args)
        {
            var result = new Dictionary<ConsoleCommands, string>();
            // Holds the option that is waiting for its value; it is reset after one value is
            // taken, so a second plain argument in a row is dropped.
            var keyCommand = ConsoleCommands.None;

            //parse the args
            foreach (var arg in args)
            {
                // Help wins even after valid options: the map is emptied, so the caller sees no
                // options and usage is printed below.
                if (new[] {"/?", "-h", "--help"}.Contains(arg))
                {
                    result.Clear();
                    break;
                }

                if (arg.StartsWith("-"))
                {
                    // A single dash is matched only against short keys and a double dash only
                    // against long keys, since the other parameter is null and no wrapper has a
                    // null key.
                    string key = arg;
                    string fullKey = null;
                    if (arg.StartsWith("--"))
                    {
                        key = null;
                        fullKey = arg;
                    }

                    keyCommand = IsCommandKeyValid(key, fullKey);
                    if (keyCommand != ConsoleCommands.None)
                    {
                        // An option given twice takes the value given last.
                        result[keyCommand] = null;
                    }
                    else
                    {
                        // An unknown option voids the whole line rather than being skipped.
                        result.Clear();
                        break;
                    }
                }
                else
                {
                    //value for the preceding key command
                    if (keyCommand != ConsoleCommands.None)
                    {
                        // Values are trimmed; an option with no following value keeps null, which
                        // the checks below treat as missing.
                        result[keyCommand] = arg.Trim();
                        keyCommand = ConsoleCommands.None;
                    }
                }
            }

            //validate all.
            if (result.Count > 0)
            {
                foreach (var command in result)
                {
                    var argumentWrapper =
                        CommandsList.FirstOrDefault(x => x.Command == command.Key);
                    if (argumentWrapper != null)
                    {
                        // Options declared without predicates, here -b and -v, are accepted with
                        // any value or none.
                        if (argumentWrapper.ArgumentPredicates != null &&
                            argumentWrapper.ArgumentPredicates.Length > 0)
                        {
                            // HasDefault is false unless set, so a missing value for -s or -f
                            // fails here.
                            if (!argumentWrapper.HasDefault && string.IsNullOrEmpty(command.Value))
                            {
                                ShowParameterNotSpecifiedMessage(command.Key);
                                ShowUsage();
                                result.Clear();
                                break;
                            }

                            // Clearing and breaking at once ends the loop before the enumerator
                            // would see the changed dictionary.
                            if (!argumentWrapper.IsValid(command.Value))
                            {
                                // Parameter is not valid
                                result.Clear();
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // No options at all, help or an unknown option: usage is shown here, once.
                ShowUsage();
            }

            return result;
        }

        /// <summary>
        /// Declares each option's short and long key, its command and the predicates its value must
        /// pass; both the parser and the key lookup search this list in order.
        /// </summary>
        public static List<CommandLineArgumentWrapper> CommandsList =
            new List<CommandLineArgumentWrapper>
            {
                new CommandLineArgumentWrapper("-s", "--source", ConsoleCommands.Source,
                    SerialPortValidPredicate),
                new CommandLineArgumentWrapper("-f", "--frequency", ConsoleCommands.Frequency,
                    FrequencyValidPredicate),
                new CommandLineArgumentWrapper("-b", "--baudrate", ConsoleCommands.Baudrate),
                new CommandLineArgumentWrapper("-v", "--version", ConsoleCommands.Version)
            };

        public class CommandLineArgumentWrapper
        {
            public string CmdKey { get; set; }
            public string CmdFullKey { get; set; }
            public ConsoleCommands Command { get; set; }
            public Predicate<string>[] ArgumentPredicates { get; set; }
            public bool HasDefault { get; set; } // used if argument is empty

            public CommandLineArgumentWrapper(string cmdKey, string cmdFullKey, ConsoleCommands command,
                params Predicate<string>[] argumentPredicates)
            {
                CmdKey = cmdKey;
                CmdFullKey = cmdFullKey;
                Command = command;
                ArgumentPredicates = argumentPredicates;
            }

            public bool IsValid(string arg)
            {
                bool result = true;
                if (ArgumentPredicates != null)
                {
                    // Uses the non-short-circuit &, so every predicate runs and can print its own
                    // message even after an earlier one failed. With no predicates the result is
                    // true.
                    result = ArgumentPredicates.Aggregate(true, (current, item) => current & item(arg));
                }
                return result;
            }
        }

        /// <summary>
        /// Returns the command of the first wrapper matching either key, or None when none does.
        /// </summary>
        private static ConsoleCommands IsCommandKeyValid(string key, string fullKey)
        {
            var result = ConsoleCommands.None;

            var argumentWrapper =
                CommandsList.FirstOrDefault(x => x.CmdKey == key || x.CmdFullKey == fullKey);
            if (argumentWrapper != null)
            {
                result = argumentWrapper.Command;
            }

            return result;
        }

        private static void ShowParameterNotSpecifiedMessage(ConsoleCommands command)
        {
            Console.WriteLine("{0} Command: {1}.", "ParameterNotSpecified", command);
            Console.WriteLine($"");
        }

        /// <summary>
        /// Accepts only a name the system currently lists as a serial port, compared exactly, so
        /// com3 does not match COM3. An empty name prints usage and fails.
        /// </summary>
        private static bool SerialPortValidPredicate(string portName)
        {
            var result = false;
            if (!string.IsNullOrEmpty(portName))
            {
                if (SerialPort.GetPortNames().Contains(portName))
                {
                    result = true;
                }
                else
                {
                    Console.WriteLine("IncorrectSerialPort");
                }
            }
            else
            {
                ShowUsage();
            }

            return result;
        }

        /// <summary>
        /// Valid when GetFrequencyByName finds the name; with FrameDefinition unset, every name
        /// fails.
        /// </summary>
        private static bool FrequencyValidPredicate(string frequency)
        {
            return GetFrequencyByName(frequency) != -1;
        }

        /// <summary>
        /// The radio frequency definitions that -f names are looked up in.
        /// </summary>
        public static FrameDefinition FrameDefinition { get; set; }

        /// <summary>
        /// Returns the code of the radio frequency of that name (case-insensitive), or -1.
        /// </summary>
        public static int GetFrequencyByName(string frequency)
        {
            int result = -1;
            var radioFrequency = FrameDefinition?.RadioFrequency?.FirstOrDefault(x => string.Equals(x.Name, frequency, StringComparison.OrdinalIgnoreCase));
            if (radioFrequency != null)
            {
                result = radioFrequency.Code;
            }

            return result;
        }
    }
}
