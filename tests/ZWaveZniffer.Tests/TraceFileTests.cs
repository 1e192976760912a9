using System.IO;
using System.Linq;
using Xunit;

namespace ZWaveZniffer.Tests
{
    /// <summary>
    /// Job 1 and 4: open a trace file, list its frames, save it, comment it.
    /// </summary>
    public class TraceFileTests
    {
        [Fact]
        public void OpenListsTheFramesOfATrace()
        {
            var path = Harness.WriteTrace(new[]
            {
                Harness.Singlecast(0xC0FFEE01, 2, 3, 1, 0x20, 0x01, 0xFF),
                Harness.Singlecast(0xC0FFEE01, 3, 2, 2, 0x25, 0x03, 0x00),
            });

            var service = Harness.Open(path);

            var frames = Harness.Frames(service);
            Assert.Equal(2, frames.Count);
            Assert.Equal(new[] { 1, 2 }, frames.Select(x => x.LineNo));
            Assert.Equal(new ushort[] { 2, 3 }, frames.Select(x => x.Source));
            Assert.Equal(new ushort[] { 3, 2 }, frames.Select(x => x.Destination));
            Assert.Equal(new byte[] { 0xC0, 0xFF, 0xEE, 0x01 }, frames[0].HomeId);
            service.Dispose();
            File.Delete(path);
        }
    }
}
