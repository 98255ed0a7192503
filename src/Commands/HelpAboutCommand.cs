/*
 * WPF command that opens the help/about window as a modal dialog, owned by the ControlIO singleton
 * and using its margin.
 */
using RG.ControlIO.Windows;
using System;
using System.Windows.Input;

namespace RG.ControlIO.Commands
{
    public class HelpAboutCommand : ICommand
    {
        /// <summary>
        /// Holds the most recently opened window; each Execute replaces it with a new instance.
        /// </summary>
        public HelpAboutWindow helpWindow;
        public HelpAboutCommand()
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
            helpWindow = new HelpAboutWindow(ControlIO.Instance);
            helpWindow.Owner = ControlIO.Instance;
            helpWindow.Margin = ControlIO.Instance.Margin;
            // ShowDialog blocks Execute until the window closes.
            helpWindow.ShowDialog();
        }
    }
}
