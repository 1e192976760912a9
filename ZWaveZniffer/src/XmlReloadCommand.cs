/*
 * First rebuilds the container's definitions, then copies the container's new instances downward:
 * to the data source service, then for each document to its service, its main trace model and
 * every extra trace tab.
 */
using System;
using System.Threading;
using Utils.UI;
using ZWaveZniffer.Interfaces;

namespace ZWaveZniffer
{
    /// <summary>
    /// Reads the frame and command class definitions again and hands them to the data source
    /// service and to every open document.
    /// </summary>
    public class XmlReloadCommand : CommandContainerBase
    {
        public XmlReloadCommand(IZnifferContainer container, Func<object, DialogSettings, bool> showDialog)
            : base(container, showDialog)
        {
        }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            // Both initialisations run before any assignment, so every consumer below receives the
            // refreshed instances.
            Container.InitializeZWaveDefinition();
            Container.InitializeFrameDefinition();
            Container.DataSourceService.FrameDefinition = Container.FrameDefinition;
            // A document keeps its definitions in its service, its main trace model and each tab
            // in TraceViewModels; all three are set, or a tab would go on with the previous
            // definitions.
            foreach (var key in Container.GetKeys())
            {
                var service = Container.Get(key);
                service.FrameDefinition = Container.FrameDefinition;
                service.ZWaveDefinition = Container.ZWaveDefinition;
                service.ZnifferModel.TraceModel.FrameDefinition = Container.FrameDefinition;
                service.ZnifferModel.TraceModel.ZWaveDefinition = Container.ZWaveDefinition;
                foreach (var traceModel in service.ZnifferModel.TraceViewModels)
                {
                    traceModel.FrameDefinition = Container.FrameDefinition;
                    traceModel.ZWaveDefinition = Container.ZWaveDefinition;
                }
            }
        }
    }
}
