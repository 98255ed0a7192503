/*
 * WPF command that saves the receiver's diagram through the one-argument Utils.SaveDiagram. The
 * exit and new-diagram commands run it and then read IsDiagramCurrentlySaved to see whether the
 * save happened.
 */
using System;
using System.Windows.Input;
using RG.ControlIO.CommonClasses;

namespace RG.ControlIO.Commands
{
    public class SaveDialogCommand : System.Windows.Input.ICommand
    {
        private ControlIO _receiver;
        public SaveDialogCommand(ControlIO connectInstance)
        {
            _receiver = connectInstance;
        }
        private void propChanged_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            CanExecuteChanged(this, e);
        }
        public bool CanExecute(object parameter)
        {
            // Enabled only for a non-null receiver; Execute passes _receiver on unchecked.
            return (_receiver != null);
        }
        public event EventHandler CanExecuteChanged;
        public void Execute(object parameter)
        {
            Utils.SaveDiagram(_receiver);
        }
    }
}
