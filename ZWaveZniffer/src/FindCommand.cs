using System.Threading;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    public class FindCommand : CommandBaseEx
    {
        public FindCommand(IZnifferService znifferService)
            : base(znifferService)
        {
        }

        #region Overrides
        /// <summary>
        /// Opens the find popup loaded with the current find criteria; its OK runs FindNextCommand.
        /// </summary>
        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            var traceModel = ZnifferModel.TraceModel;
            traceModel.FindFilterModel.FillFrom(traceModel.FindFilterObject);
            traceModel.FindFilterModel.Name = parameter as string;
            traceModel.FindFilterModel.IsPopupOpen = true;
        }
        #endregion
    }
}
