/*
 * Does nothing when executed: ExecuteInner is empty, so running this command changes no state.
 */
using System.Threading;
using ZWaveZniffer.Enums;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    public class ResetSortCommand : CommandBaseEx
    {
        public ResetSortCommand(Interfaces.IZnifferService znifferService) : base(znifferService) { }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
        }
    }
}
