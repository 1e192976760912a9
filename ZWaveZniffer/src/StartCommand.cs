using System;
using System.Threading;
using Utils;
using Utils.UI;
using ZWave.Layers;
using ZWaveZniffer.Interfaces;
using ZWaveZniffer.Services;

namespace ZWaveZniffer
{
    /// <summary>
    /// Opens the data source model's current file, or else captures from its current port with its
    /// current debug port. A paused capture of that source is resumed; any other document of that
    /// source is closed and replaced.
    /// </summary>
    public class StartCommand : CommandContainerBase
    {
        public StartCommand(IZnifferContainer container, Func<object, DialogSettings, bool> showDialog)
            : base(container, showDialog)
        {
            UseBackgroundThread = true;
            // A running capture must be stopped or paused first.
            SetCanExecute(param => Container.ActiveZnifferModel == null || Container.ActiveZnifferModel.State != AppDocumentStates.Started);
        }

        /// <summary>
        /// Cancelling stops reading a trace file.
        /// </summary>
        protected override bool CanCancelInner(object parameter)
        {
            return true;
        }

        protected override void ExecuteInner(object parameter, CancellationToken cancellationToken)
        {
            var dataSourceModel = Container.DataSourceService.DataSourceModel;
            IDataSource dataSource = dataSourceModel.CurrentFile;
            if (dataSource == null)
                dataSource = dataSourceModel.CurrentPort;
            if (dataSource == null)
                return;
            // The file is taken once, so a later start captures from the current port again.
            dataSourceModel.CurrentFile = null;

            var key = dataSource.SourceName;
            IZnifferService service;
            if (Container.Exists(key) && Container.Get(key).ZnifferModel.State == AppDocumentStates.Paused)
            {
                service = Container.Get(key);
            }
            else
            {
                if (Container.Exists(key))
                    Container.DisposeAndRemove(key);
                service = Container.Create(key, dataSource, dataSourceModel.CurrentDebugPort);
                if (service == null)
                    return;
                if (!(dataSource is FileDataSource))
                {
                    // Without a chosen path the capture goes to a temporary file, deleted when
                    // the service is disposed.
                    service.ZnifferModel.StoragePath = dataSourceModel.StoragePath ?? ZnifferService.GetTempFileName(ZnifferService.WorkingStoragePre, ".zlf", 0);
                    service.ZnifferModel.HasUnsavedData = true;
                }
                service.ZnifferModel.Frequencies = dataSourceModel.Frequencies;
                service.ZnifferModel.CurrentFrequency = dataSourceModel.CurrentFrequency != null ? dataSourceModel.CurrentFrequency.Code : dataSourceModel.LastUsedFrequency;
                service.CaptureSettings = Container.UISO.CaptureSettings;
            }
            service.Start(cancellationToken);
        }
    }
}
