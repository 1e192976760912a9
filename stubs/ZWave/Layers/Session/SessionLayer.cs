// Stand-in for the outside ZWave library: SessionLayer, which numbers the sessions (clients) of the application layers.
using System.Threading;

namespace ZWave.Layers.Session
{
    public class SessionLayer
    {
        private static int _lastSessionId;

        /// <summary>A session id not given out before in this process, so chunks of different clients stay apart in one trace.</summary>
        public ushort NextSessionId()
        {
            return (ushort)Interlocked.Increment(ref _lastSessionId);
        }
    }
}
