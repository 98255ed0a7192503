using System.Configuration;
using System.Windows;

namespace RG.ControlIO.Properties
{
    /// <summary>
    /// Application settings: the documentation address opened by the Wiki command, and the window
    /// preferences that UserPreferences reads at start and saves on close (user scope).
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Address handed to the shell by the Wiki command.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("https://example.com/")]
        public string DocumentationURL
        {
            get { return (string)this["DocumentationURL"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("720")]
        public double WindowHeight
        {
            get { return (double)this["WindowHeight"]; }
            set { this["WindowHeight"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1280")]
        public double WindowWidth
        {
            get { return (double)this["WindowWidth"]; }
            set { this["WindowWidth"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("50")]
        public double WindowTop
        {
            get { return (double)this["WindowTop"]; }
            set { this["WindowTop"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("50")]
        public double WindowLeft
        {
            get { return (double)this["WindowLeft"]; }
            set { this["WindowLeft"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Normal")]
        public WindowState WindowState
        {
            get { return (WindowState)this["WindowState"]; }
            set { this["WindowState"] = value; }
        }

        /// <summary>
        /// Opacity of the diagram while see-through is on.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0.4")]
        public double UIOpacity
        {
            get { return (double)this["UIOpacity"]; }
            set { this["UIOpacity"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool SeeThrough
        {
            get { return (bool)this["SeeThrough"]; }
            set { this["SeeThrough"] = value; }
        }
    }
}
