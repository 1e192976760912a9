/*
 * Runs the zniffer from the command line. Arguments are parsed into a map from command to value,
 * Frequency and Source are applied first, and the remaining commands follow. A Source command
 * starts a capture on a serial port and prints each frame as it is added to the trace. The capture
 * stops when a line is read from standard input. Version prints the version line.
 */
using Utils;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Threading;
using ZWave.Layers;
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
    /// Does nothing when parsing yields no commands. An IOException thrown while running them ends
    /// processing quietly, while other exceptions reach the caller.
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
        // Frequency and Source are handled first, whatever their order on the command line, so the
        // frequency is set before the capture starts; they are removed so the second loop does not handle them again.
        foreach (var key in new ConsoleCommands[] { ConsoleCommands.Frequency, ConsoleCommands.Source })
        {
            if (commands.ContainsKey(key))
            {
                ProcessCommandArgs(key, commands[key]);
                commands.Remove(key);
            }
        }
        // The remaining commands, such as Version, run in the map's enumeration order.
        foreach (var command in commands)
        {
            ProcessCommandArgs(command.Key, command.Value);
        }
    }
    private void ProcessCommandArgs(ConsoleCommands commandKey, string commandValue)
    {
        // The raw argument value is echoed before each command is handled.
        Console.WriteLine(commandValue);
        switch (commandKey)
        {
            case ConsoleCommands.Source:
                // The value is the serial port name, which is opened at 115200 baud. The capture
                // is written to a new temporary .zlf file named from the service's working storage
                // prefix.
                ZnifferService.ZnifferModel.DataSource = new SerialPortDataSource(commandValue, BaudRates.BaudRate115200);
                ZnifferService.ZnifferModel.StoragePath = ZnifferService.GetTempFileName(ZnifferService.WorkingStoragePre, ".zlf", 0);
                // Start replaces the trace's frame collection, so the printer subscribes after it.
                ZnifferService.Start(CancellationToken.None);
                ZnifferService.ZnifferModel.TraceModel.ZnifferFrames.CollectionChanged += ZnifferFrames_CollectionChanged;
                // Blocks until a line is read, which keeps the process printing frames.
                Console.ReadLine();
                ZnifferService.Stop();
                break;
            case ConsoleCommands.Frequency:
                // The frequency name is looked up by the helper and the result is narrowed to a
                // byte.
                ZnifferService.ZnifferModel.CurrentFrequency = (byte)CommandLineValidationHelper.GetFrequencyByName(commandValue);
                break;
            case ConsoleCommands.Version:
                Console.WriteLine(CommandLineValidationHelper.VersionLine);
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Reset clears the console. Add prints each new IntRef item by looking up its frame in the
    /// service's inner frame store; an exception for one item is swallowed, so later items still
    /// print. Other actions are ignored.
    /// </summary>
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
