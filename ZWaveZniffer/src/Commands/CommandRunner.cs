using System.Threading;

namespace ZWaveZniffer.Commands
{
    /// <summary>
    /// Runs a command: a background command is queued on the thread pool and this returns at once;
    /// any other runs on the calling thread before this returns.
    /// </summary>
    public class CommandRunner
    {
        public void ExecuteAsync(CommandBase command, object parameter)
        {
            if (command.UseBackgroundThread)
                ThreadPool.QueueUserWorkItem(state => command.Run(parameter));
            else
                command.Run(parameter);
        }
    }
}
