/*
 * WPF command that applies the diagram command handler's ZoomCommand, passing the ControlIO window
 * as the parameter.
 */
using System;
using System.Windows.Input;

namespace RG.ControlIO.Commands
{
    public class DefaultZoomCommand : ICommand
    {
        public DefaultZoomCommand()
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
            // A non-null parameter skips the call entirely, so only parameterless invocations
            // change the zoom.
            if (parameter == null)
            {
                ControlIO.Instance.myDiagram.CommandHandler.ZoomCommand.Execute(ControlIO.Instance);
            }
        }
    }
}
