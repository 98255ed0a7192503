/*
 * WPF command that copies the overview menu item's current check state into ShowOverview without
 * changing the check state.
 */
using System;
using System.Windows.Input;

namespace RG.ControlIO.Commands
{
    public class ShowOverviewCommand : ICommand
    {
        public ShowOverviewCommand()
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
            // Unlike KeyShowOverviewCommand, it does not flip IsChecked; it reads the value as it
            // stands, so ShowOverview takes whatever the menu item already shows.
            ControlIO.Instance.globalBindingProperties.ShowOverview = ControlIO.Instance.MenuItemShowOverview.IsChecked;
        }
    }
}
