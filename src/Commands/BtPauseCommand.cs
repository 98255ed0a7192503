/*
 * WPF command that flips the ControlIO singleton between paused and running.
 */
using System;
using System.Windows.Input;

namespace RG.ControlIO.Commands
{
    public class BtPauseCommand : ICommand
    {
        public BtPauseCommand()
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
            // Reads IsPaused and passes its negation, so each Execute toggles: a paused engine
            // resumes and a running one pauses. The second argument is always false here.
            ControlIO.Instance.SetPaused(!ControlIO.Instance.globalBindingProperties.IsPaused, false);
        }

    }
}
