/*
 * WPF command that wipes the ControlIO singleton's event logger: the bound text, the pending queue
 * and the stored log data.
 */
using System;
using System.Windows.Input;

namespace RG.ControlIO.Commands
{
    public class ClearLoggerCommand : ICommand
    {
        public ClearLoggerCommand()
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
            // All three stores are cleared together, so no earlier entry remains in the text, the
            // queue or the data.
            ControlIO.Instance.globalBindingProperties.EventsLoggerText = "";
            ControlIO.Instance.loggerQueue.Clear();
            ControlIO.Instance.loggerData.Clear();
        }
    }
}
