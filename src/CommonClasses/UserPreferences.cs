using System;
using System.Windows;
using RG.ControlIO.Properties;

namespace RG.ControlIO.CommonClasses
{
    /// <summary>
    /// Window size, position, state and see-through opacity, read from the user settings when
    /// created and written back by Save.
    /// </summary>
    public class UserPreferences
    {
        public double WindowHeight { get; set; }
        public double WindowWidth { get; set; }
        public double WindowTop { get; set; }
        public double WindowLeft { get; set; }
        public WindowState WindowState { get; set; }
        public double UIOpacity { get; set; }
        public bool SeeThrough { get; set; }

        /// <summary>
        /// Loads the saved values (the setting defaults on a first run) and fits the window onto
        /// the screens present now, so a position saved on a detached screen is brought back.
        /// </summary>
        public UserPreferences()
        {
            Settings settings = Settings.Default;
            WindowHeight = settings.WindowHeight;
            WindowWidth = settings.WindowWidth;
            WindowTop = settings.WindowTop;
            WindowLeft = settings.WindowLeft;
            WindowState = settings.WindowState;
            UIOpacity = settings.UIOpacity;
            SeeThrough = settings.SeeThrough;

            WindowHeight = Math.Min(WindowHeight, SystemParameters.VirtualScreenHeight);
            WindowWidth = Math.Min(WindowWidth, SystemParameters.VirtualScreenWidth);
            WindowTop = Math.Max(SystemParameters.VirtualScreenTop, Math.Min(WindowTop,
                SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight - WindowHeight));
            WindowLeft = Math.Max(SystemParameters.VirtualScreenLeft, Math.Min(WindowLeft,
                SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth - WindowWidth));
        }

        /// <summary>
        /// Writes the values to the user settings. A minimized window is saved as normal, so the
        /// next start does not open out of sight.
        /// </summary>
        public void Save()
        {
            Settings settings = Settings.Default;
            settings.WindowHeight = WindowHeight;
            settings.WindowWidth = WindowWidth;
            settings.WindowTop = WindowTop;
            settings.WindowLeft = WindowLeft;
            settings.WindowState = WindowState == WindowState.Minimized ? WindowState.Normal : WindowState;
            settings.UIOpacity = UIOpacity;
            settings.SeeThrough = SeeThrough;
            settings.Save();
        }
    }
}
