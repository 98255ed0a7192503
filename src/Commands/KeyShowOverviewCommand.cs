/*
 * Keyboard toggle for the overview: it flips the menu item's check mark and copies the result into
 * ShowOverview.
 */
using System;
using System.Windows.Input;

namespace RG.ControlIO.Commands
{
    public class KeyShowOverviewCommand : ICommand
    {
        public KeyShowOverviewCommand()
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
            // The menu item is flipped first and then read, so ShowOverview always matches the
            // check mark. For example, checked true becomes false, and both end false.
            ControlIO.Instance.MenuItemShowOverview.IsChecked = !ControlIO.Instance.MenuItemShowOverview.IsChecked;
            ControlIO.Instance.globalBindingProperties.ShowOverview = ControlIO.Instance.MenuItemShowOverview.IsChecked;
        }
    }
}
