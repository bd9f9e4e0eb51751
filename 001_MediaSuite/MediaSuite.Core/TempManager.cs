using System.IO;

namespace MediaSuite.Core
{
    /// <summary>
    /// The folder for intermediate download and encode files; a chosen folder is kept as a setting.
    /// </summary>
    public static class TempManager
    {
        private static readonly SettingProperty TempPathProperty = SettingProperty.Register("TempPath", typeof(string), Path.Combine(Path.GetTempPath(), "MediaSuite"));

        public static string DefaultTempPath
        {
            get
            {
                return (string)SettingManager.GetSettingValue(TempPathProperty);
            }
            set
            {
                SettingManager.SetSettingValue(TempPathProperty, value);
            }
        }
    }
}
