/*
 * Stores settings as a flat name-to-string map in a JSON file. The map is loaded on first access,
 * and the whole file is rewritten on each set. Every read and write holds one lock, and values are
 * converted to and from text with the invariant culture. Changing SettingsFile drops the cached
 * map, so the next access reloads from the new path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace MediaSuite.Core
{
    /// <summary>
    /// Keeps setting values in a file in the user's application-data folder, written on each set.
    /// </summary>
    public static class SettingManager
    {
        public static readonly string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MediaSuite");

        private static readonly object m_lock = new object();
        private static string m_settingsFile = Path.Combine(DataFolder, "settings.json");
        /// <summary>
        /// Null means not yet loaded. The Values getter fills it and is only called under m_lock.
        /// </summary>
        private static Dictionary<string, string> m_values;

        /// <summary>
        /// The file the values live in; setting it, even to the same path, loads the values afresh.
        /// </summary>
        public static string SettingsFile
        {
            get
            {
                return m_settingsFile;
            }
            set
            {
                lock (m_lock)
                {
                    m_settingsFile = value;
                    m_values = null;
                }
            }
        }

        public static object GetSettingValue(SettingProperty setting)
        {
            lock (m_lock)
            {
                string text;
                if (!Values.TryGetValue(setting.Name, out text))
                {
                    return setting.DefaultValue;
                }
                try
                {
                    // The stored text is converted to the setting's Type. For example, "3" with
                    // typeof(int) gives 3, while unparsable or out-of-range text falls back to the
                    // default.
                    return Convert.ChangeType(text, setting.Type, CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    return setting.DefaultValue;
                }
                catch (OverflowException)
                {
                    return setting.DefaultValue;
                }
            }
        }

        public static void SetSettingValue(SettingProperty setting, object value)
        {
            lock (m_lock)
            {
                // Reading Values first loads the existing file, so setting one value keeps all the
                // others.
                Values[setting.Name] = Convert.ToString(value, CultureInfo.InvariantCulture);
                // GetFullPath gives a bare file name such as "settings.json" a real directory.
                // Without it, GetDirectoryName would return an empty string, which CreateDirectory
                // rejects.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(m_settingsFile)));
                File.WriteAllText(m_settingsFile, JsonSerializer.Serialize(m_values));
            }
        }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (m_values == null)
                {
                    m_values = new Dictionary<string, string>();
                    try
                    {
                        if (File.Exists(m_settingsFile))
                        {
                            // A file holding JSON null deserializes to null, so the empty map is
                            // kept. Malformed JSON is logged and also leaves the map empty, and
                            // the next set overwrites the file.
                            m_values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(m_settingsFile)) ?? m_values;
                        }
                    }
                    catch (JsonException ex)
                    {
                        Logger.WriteLine(ex);
                    }
                }
                return m_values;
            }
        }
    }
}
