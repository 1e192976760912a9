/*
 * This UDP capture service is an empty shell: Start, Pause and Stop do nothing here.
 */
using System.Net.Sockets;
using System.Threading;
using ZWave.ZnifferApplication.Devices;
using ZWave.ZnifferApplication;

namespace ZWaveZniffer.Services
{
    public class UdpZnifferService : ZnifferService
    {
        /// <summary>
        /// Both properties are only stored; none of the methods here reads them.
        /// </summary>
        public Zniffer UdpListeningZniffer { get; set; }
        public ZnifferApplicationLayer ZnifferApplicationLayer { get; set; }

        public UdpZnifferService()
        {
           
        }

        public override void Pause()
        {

        }

        public override void Start(CancellationToken cancellationToken)
        {

        }

        public override void Stop()
        {

        }
    }
}
