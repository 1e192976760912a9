using Utils;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using ZWaveZniffer.Services;

namespace ZWaveZniffer
{
public class CommandLineConsole
{
    public ZnifferService ZnifferService { get; set; }
    public CommandLineConsole(ZnifferService znifferService)
    {
        ZnifferService = znifferService;
    }
    /// <summary>
    /// IOException from console handling is swallowed, so command-line mode ends quietly.
    /// </summary>
    internal void ProcessCommandLine(string[] args)
    {
        var commands = CommandLineValidationHelper.ParseAndValidateCommandLineArgs(args);
        if (commands.Count > 0)
        {
            try
            {
                ProcessCommandLine(commands);
            }
            catch (IOException)
            {
            }
        }
    }
    private void ProcessCommandLine(IDictionary<ConsoleCommands, string> commands)
    {
        // Source and Frequency are handled first, whatever their order on the command line; they
        // are removed so the second loop does not handle them again.
        foreach (var key in new ConsoleCommands[] { ConsoleCommands.Source, ConsoleCommands.Frequency })
        {
            if (commands.ContainsKey(key))
            {
                ProcessCommandArgs(key, commands[key]);
                commands.Remove(key);
            }
        }
        foreach (var command in commands)
        {
            ProcessCommandArgs(command.Key, command.Value);
        }
    }
    private void ProcessCommandArgs(ConsoleCommands commandKey, string commandValue)
    {
        UIStatusObject uiStatusObject = new UIStatusObject();
        Console.WriteLine(commandValue);
        switch (commandKey)
        {
            case ConsoleCommands.Source:
                uiStatusObject.LastUsedSerialPort = commandValue;
                break;
            case ConsoleCommands.Frequency:
                uiStatusObject.LastUsedFrequency = 0x00;
                break;
            default:
                break;
        }

        // The handler is attached again on each command, so with several commands every frame is
        // printed several times.
        ZnifferService.ZnifferModel.TraceModel.ZnifferFrames.CollectionChanged += ZnifferFrames_CollectionChanged;

        // Blocks until a line is read, which keeps the process printing frames; each command waits
        // for its own Enter.
        Console.ReadLine();
    }
    private void ZnifferFrames_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Reset:
                {
                    Console.Clear();
                }
                break;
            case NotifyCollectionChangedAction.Add:
                {
                    if (e.NewItems != null)
                    {
                        foreach (var item in e.NewItems)
                        {
                            if (item is IntRef intRef)
                            {
                                try
                                {
                                    // Frames that fail to resolve or format are skipped rather
                                    // than stopping the output.
                                    Console.WriteLine(ZnifferService.InnerZnifferFrames.GetItem(intRef).ToString());
                                }
                                catch { }
                            }
                        }
                    }
                }
                break;
        }
    }


}
}
