/*
 * Copies four node and port colors from the receiver window's resource dictionary into
 * GlobalVariables as strings, so any code that reads those globals gets the values from the
 * resources.
 */
using RG.ControlIO.Global;
using System;
using System.Windows.Input;

namespace RG.ControlIO.Commands
{
    public class SetColorsFromResourceDictionaryCommand : ICommand
    {
        private ControlIO _receiver;

        public SetColorsFromResourceDictionaryCommand()
        {

        }
        /// <summary>
        /// The as cast yields null for any object that is not a ControlIO, and the parameterless
        /// constructor leaves _receiver null as well.
        /// </summary>
        public SetColorsFromResourceDictionaryCommand(object receiver)
        {
            _receiver = receiver as ControlIO;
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
            // Each key is read through the resource indexer and converted with ToString, so the
            // resource is stored in its string form. All four keys are looked up again on every
            // call.
            GlobalVariables.NodeDigitalPortONColor = _receiver.Resources["NodeDigitalPortONColor"].ToString();
            GlobalVariables.NodeConnectedPortColor = _receiver.Resources["NodeConnectedPortColor"].ToString();
            GlobalVariables.NodeDefaultPortColor = _receiver.Resources["NodeDefaultPortColor"].ToString();
            GlobalVariables.DefaultCustomNodeColor = _receiver.Resources["DefaultCustomNodeColor"].ToString();
        }
    }
}
