/*
 * WPF command that advances the ControlIO singleton by one step through DoStep(false); it can
 * always execute, and one constructor can keep a ControlIO receiver.
 */
using System;
using System.Windows.Input;

namespace RG.ControlIO.Commands
{
    public class BtDebugStepCommand : ICommand
    {
        private ControlIO _receiver;

        public BtDebugStepCommand()
        {

        }
        public BtDebugStepCommand(object receiver)
        {
            // The as cast gives null for any object that is not a ControlIO, without throwing.
            _receiver = receiver as ControlIO;
        }

        /// <summary>
        /// Forwards a property change as CanExecuteChanged, with this command as sender and the
        /// change args as the event args.
        /// </summary>
        private void propChanged_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            CanExecuteChanged(this, e);
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            ControlIO.Instance.DoStep(false);
        }
    }
}
