using System;
using System.Threading;
using System.Windows.Input;

namespace ZWaveZniffer
{
    /// <summary>
    /// Base of every command: runs the execute delegate, or the ExecuteInner override, with a
    /// cancellation token of its own for each run.
    /// </summary>
    public class CommandBase : ICommand
    {
        protected Action<object, CancellationToken> _execute;
        private Func<object, bool> _canExecute;
        private CancellationTokenSource _cancellationTokenSource;

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Raised when an execution has finished, on the thread that ran it.
        /// </summary>
        public event Action OnCompleted;

        public string Text { get; set; }

        /// <summary>
        /// When set, Execute queues the command on a background thread and returns at once.
        /// </summary>
        public bool UseBackgroundThread { get; set; }

        public CommandBase(Action<object, CancellationToken> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public void SetCanExecute(Func<object, bool> canExecute)
        {
            _canExecute = canExecute;
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            new Commands.CommandRunner().ExecuteAsync(this, parameter);
        }

        /// <summary>
        /// Runs the command on the calling thread; the token is cancelled by Cancel while it runs.
        /// </summary>
        internal void Run(object parameter)
        {
            var cancellationTokenSource = new CancellationTokenSource();
            _cancellationTokenSource = cancellationTokenSource;
            try
            {
                ExecuteAction(parameter, cancellationTokenSource.Token);
            }
            finally
            {
                Interlocked.CompareExchange(ref _cancellationTokenSource, null, cancellationTokenSource);
                OnCompleted?.Invoke();
            }
        }

        public bool CanCancel(object param)
        {
            return CanCancelAction(param);
        }

        public void Cancel()
        {
            _cancellationTokenSource?.Cancel();
        }

        protected virtual bool CanCancelAction(object param)
        {
            return CanCancelInner(param);
        }

        protected virtual bool CanCancelInner(object param)
        {
            return false;
        }

        protected virtual void ExecuteAction(object param, CancellationToken token)
        {
            ExecuteInner(param, token);
        }

        protected virtual void ExecuteInner(object param, CancellationToken token)
        {
            _execute?.Invoke(param, token);
        }
    }
}
