/*
 * WPF command that hands opening a diagram to Utils.CheckAndLoadDiagram, using the receiver given
 * at construction.
 */
using RG.ControlIO.CommonClasses;
using System;
using System.Windows.Input;

namespace RG.ControlIO.Commands
{
    public class OpenDialogCommand : System.Windows.Input.ICommand
    {
        private ControlIO _receiver;
        public OpenDialogCommand(ControlIO connectInstance)
        {
            _receiver = connectInstance;
        }

        private void propChanged_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            CanExecuteChanged(this, e);
        }
        public bool CanExecute(object parameter)
        {
            // Enabled only when a ControlIO instance was supplied; Execute itself passes _receiver
            // on without checking it.
            return (_receiver != null);
        }
        public event EventHandler CanExecuteChanged;
        public void Execute(object parameter)
        {
            Utils.CheckAndLoadDiagram(_receiver);
        }
    }
}
