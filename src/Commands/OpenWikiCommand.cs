/*
 * WPF command that opens the documentation URL stored in the application settings.
 */
using System;
using System.Windows.Input;

namespace RG.ControlIO.Commands
{
    public class OpenWikiCommand : ICommand
    {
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
            // Process.Start is given the URL string, so the shell opens it with the default
            // handler for that address.
            System.Diagnostics.Process.Start(Properties.Settings.Default.DocumentationURL);
        }


    }

}
