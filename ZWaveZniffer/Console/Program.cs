using System;
using Utils.UI;
using ZWaveZniffer.Services;
using ZWaveZnifferUI;
using ZWaveZnifferUI.Models;
using ZWaveZnifferUI.ViewModels;

namespace ZWaveZniffer
{
    /// <summary>
    /// Console entry point: joins a serial capture service to its model as the desktop program
    /// does, with dispatching done inline, and hands it to the command line.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            Func<object, DialogSettings, bool> showDialog = (dialog, settings) =>
            {
                Console.WriteLine(settings.Description);
                return false;
            };
            // The container loads the definitions from the Xml folder beside the program.
            var container = new AppZnifferContainer(new UIStatusObject(), showDialog);
            var service = new SerialZnifferService
            {
                ColorSettings = container.ColorSettings,
                FrameDefinition = container.FrameDefinition,
                ZWaveDefinition = container.ZWaveDefinition,
                Invoke = action => action(),
                BeginInvoke = action => action(),
                ShowDialog = showDialog
            };
            var model = new ZnifferModel();
            model.TraceModel = new TraceViewModel(service.InnerZnifferFrames, service.Sessions, service.ColorSettings, service.FrameDefinition, service.ZWaveDefinition, service.SecurityManager);
            model.InitializeCommands(service);
            service.ZnifferModel = model;

            CommandLineValidationHelper.FrameDefinition = container.FrameDefinition;
            new CommandLineConsole(service).ProcessCommandLine(args);
            // Removes the capture's temporary files.
            service.Dispose();
        }
    }
}
