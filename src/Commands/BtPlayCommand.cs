/*
 * WPF command, always executable, that asks the ControlIO singleton to toggle its running mode.
 */
using System;
using System.Windows.Input;

namespace RG.ControlIO.Commands
{
    public class BtPlayCommand : ICommand
    {
        public BtPlayCommand()
        {

        }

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
            // ToggleRunningMode chooses the new mode itself; this command passes no state, only
            // the constant false.
            ControlIO.Instance.ToggleRunningMode(false);
        }


    }
}
