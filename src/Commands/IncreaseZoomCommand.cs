/*
 * WPF command that zooms the diagram in by forwarding to the diagram command handler's
 * IncreaseZoomCommand.
 */
using System;
using System.Windows.Input;

namespace RG.ControlIO.Commands
{
    public class IncreaseZoomCommand : ICommand
    {
        public IncreaseZoomCommand()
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
            // Acts only for a null parameter; any non-null parameter makes Execute do nothing.
            if (parameter == null)
            {
                // The ControlIO window is passed as the handler command's parameter.
                ControlIO.Instance.myDiagram.CommandHandler.IncreaseZoomCommand.Execute(ControlIO.Instance);
            }
        }
    }
}
