/*
 * WPF command that saves the receiver's diagram through Utils.SaveDiagram with the second argument
 * true, where SaveDialogCommand uses the one-argument call.
 */
using RG.ControlIO.CommonClasses;
using System;
using System.Windows.Input;

namespace RG.ControlIO.Commands
{
    public class SaveAsDialogCommand : System.Windows.Input.ICommand
    {
        private ControlIO _receiver;
        public SaveAsDialogCommand(ControlIO connectInstance)
        {
            _receiver = connectInstance;
        }

        private void propChanged_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            CanExecuteChanged(this, e);
        }
        public bool CanExecute(object parameter)
        {
            // Enabled only when constructed with a non-null ControlIO; Execute passes _receiver on
            // as it is.
            return (_receiver != null);
        }
        public event EventHandler CanExecuteChanged;
        public void Execute(object parameter)
        {
            Utils.SaveDiagram(_receiver, true);
        }
    }
}
