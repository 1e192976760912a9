using System;
using System.Threading;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    /// <summary>
    /// Opens another view of the same trace in a new tab, with its own filter and highlighting.
    /// </summary>
    public class TabAddCommand : CommandBaseEx
    {
        public TabAddCommand(IZnifferService znifferService)
            : base(znifferService)
        {
        }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            // The trace model type lives in the UI; the new view is built like the document's
            // own, over the same frames, sessions, definitions and keys.
            var traceModel = (ITraceModel)Activator.CreateInstance(ZnifferModel.TraceModel.GetType(),
                ZnifferService.InnerZnifferFrames, ZnifferService.Sessions, ZnifferService.ColorSettings,
                ZnifferService.FrameDefinition, ZnifferService.ZWaveDefinition, ZnifferService.SecurityManager);
            traceModel.Settings = ZnifferModel.TraceModel.Settings;
            traceModel.Name = "Trace " + (ZnifferModel.TraceViewModels.Count + 2);
            ZnifferModel.TraceViewModels.Add(traceModel);
            ZnifferService.RefreshZnifferFrames(traceModel, cancellationToken);
        }
    }
}
