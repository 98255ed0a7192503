using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Shell;
using RG.ControlIO.CommonClasses;

namespace RG.ControlIO
{
    /// <summary>
    /// The start: only the first instance opens the window; a later start hands its command line
    /// to the first one and ends.
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        [STAThread]
        public static void Main()
        {
            if (SingleInstance<App>.InitializeAsFirstInstance(GlobalConstants.Product))
            {
                App application = new App();
                application.InitializeComponent();
                application.Run(ControlIO.Instance);
                SingleInstance<App>.Cleanup();
            }
        }

        /// <summary>
        /// Receives the arguments of a later start; the window runs them or keeps them until the
        /// plugins are loaded.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            return ControlIO.Instance.ProcessCommandLineArgs(args);
        }
    }
}
