/*
 * Wraps a CommandBase as a WPF ICommand that can be declared and bound in XAML, since Freezable
 * allows use as a resource with a bindable Command property. Execute hands the command and
 * parameter to CommandRunner, and CanExecuteChanged follows CommandManager's requery events.
 */
using System;
using System.Windows;
using System.Windows.Input;

using ZWaveZniffer;
using ZWaveZniffer.Commands;


namespace ZWaveZnifferUI
{
    public class CommandReference : Freezable, ICommand
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command", typeof(CommandBase), typeof(CommandReference), new PropertyMetadata(OnCommandChanged));

        public class CommandExecuteArgs
        {
            public CommandBase Command { get; set; }
            public object Parameter { get; set; }
        }
        public CommandBase Command
        {
            get { return (CommandBase)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
        public bool CanExecute(object parameter)
        {
            // With no Command assigned, the wrapper reports that it cannot execute.
            return Command != null && Command.CanExecute(parameter);
        }
        public void Execute(object parameter)
        {
            // Runs through CommandRunner.ExecuteAsync and does not check CanExecute first.
            new CommandRunner().ExecuteAsync(Command, parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }


        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        { }
        /// <summary>
        /// Freezable needs this factory to create instances when it clones or freezes the object.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new CommandReference();
        }

   }
}
