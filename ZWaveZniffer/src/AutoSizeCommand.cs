/*
 * Turns on column auto-sizing for the main trace model first and then for each trace view model in
 * the model's collection, so every trace view resizes its columns and not only the main one.
 */
using System.Threading;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    public class AutoSizeCommand : CommandBaseEx
    {
        public AutoSizeCommand(IZnifferService znifferService)
            : base(znifferService)
        {

        }

        #region Overrides
        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            ZnifferModel.TraceModel.IsAutoSizeColumns = true;
            foreach (var vm in ZnifferModel.TraceViewModels)
            {
                vm.IsAutoSizeColumns = true;
            }
        }
        #endregion
    }
}
