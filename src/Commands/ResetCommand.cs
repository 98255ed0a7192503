/*
 * WPF command, always enabled, that resets the ControlIO singleton through DoReset(false).
 */
using log4net;
using System;
using System.Windows.Input;
using RG.ControlIO.CommonClasses;

namespace RG.ControlIO.Commands
{
    public class ResetCommand : ICommand
    {
        readonly static ILog log = LogManager.GetLogger(typeof(ResetCommand));

        public ResetCommand()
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

            // The reset goes through the singleton instance; the command passes only the constant
            // false.
            ControlIO.Instance.DoReset(false);
        }

    }
}
