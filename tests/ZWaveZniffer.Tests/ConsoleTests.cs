using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ZWaveZniffer.Tests
{
    /// <summary>
    /// The console program's own start, Program.Main, with its options.
    /// </summary>
    public class ConsoleTests
    {
        /// <summary>
        /// Console.Out is process-wide, so it is swapped for the run and put back in finally even
        /// when Main throws; otherwise later tests would write into this writer.
        /// </summary>
        private static string RunConsole(params string[] args)
        {
            var output = new StringWriter();
            var stdout = Console.Out;
            Console.SetOut(output);
            try
            {
                // args goes inside an object array as Main's one parameter; passed bare, the
                // string array would be taken as the argument list itself.
                typeof(CommandLineConsole).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(stdout);
            }
            return output.ToString();
        }

        /// <summary>
        /// Splitting on the expected text gives one piece more than its occurrences, so one piece
        /// left after Skip(1) means exactly one occurrence.
        /// </summary>
        [Theory]
        [InlineData("-h", "Options:")]
        [InlineData("--unknown", "Options:")]
        [InlineData("-s NO_SUCH_PORT", "IncorrectSerialPort")]
        public void OptionsThatStartNothingPrintTheirMessage(string args, string expected)
        {
            // Printed once.
            Assert.Single(RunConsole(args.Split(' ')).Split(new[] { expected }, StringSplitOptions.None).Skip(1));
        }

        [Theory]
        [InlineData("eu", true)]
        [InlineData("NOWHERE", false)]
        public void FrequencyIsAcceptedOnlyByItsNameInTheDefinitions(string name, bool accepted)
        {
            // -v runs only when every option passed validation.
            var output = RunConsole("-f", name, "-v");

            Assert.Equal(accepted, output.Contains(CommandLineValidationHelper.VersionLine));
            if (accepted)
            {
                Assert.NotEqual(-1, CommandLineValidationHelper.GetFrequencyByName(name));
            }
        }
    }
}
