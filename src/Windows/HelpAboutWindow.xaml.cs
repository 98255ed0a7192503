/*
 * An About window that shows the product version through data binding and closes on a mouse press
 * or the Escape key. The window serves as its own data context, so bindings resolve against
 * VersionHelpWindow, whose setter raises PropertyChanged to refresh the view. Three handlers open
 * external web pages, ignore any launch failure, and mark the press handled.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace RG.ControlIO.Windows
{
    /// <summary>
    /// Interaction logic for HelpAboutWindow.xaml
    /// </summary>
    public partial class HelpAboutWindow : Window, INotifyPropertyChanged
    {
        public string VersionHelpWindow
        {
            get { return _VersionHelpWindow; }
            set
            {
                _VersionHelpWindow = value;
                // With no subscribers the event is null, so raising it unchecked would throw.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("VersionHelpWindow"));
                }
            }
        }
        private string _VersionHelpWindow;

        private ControlIO _receiver;

        public event PropertyChangedEventHandler PropertyChanged;

        public HelpAboutWindow(ControlIO receiver)
        {
            // Set before InitializeComponent so that bindings created while the markup loads
            // already see this window as their source.
            this.DataContext = this;

            _receiver = receiver;

            InitializeComponent();

            // Assigned through the property rather than the field so that PropertyChanged fires
            // and the bound version text updates.
            VersionHelpWindow = CommonClasses.GlobalConstants.ProductVersion;
        }

        private void HelpAboutWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void HelpAboutWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void QuataNoWebSite_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens the address in the system's default handler; the empty catch keeps a
                // failed launch from crashing the window.
                Process.Start("http://www.studio.example/");
            }
            catch
            {
            }

            // Stops the routed event here, so an ancestor's MouseDown handler, such as the
            // window's closing one, does not also run.
            e.Handled = true;
        }

        private void Facebook_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Process.Start("https://www.facebook.com/examplestudio");
            }
            catch
            {
            }

            e.Handled = true;
        }

        private void Youtube_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Process.Start("https://www.youtube.com/user/ExampleStudio");
            }
            catch
            {
            }

            e.Handled = true;
        }
    }
}
