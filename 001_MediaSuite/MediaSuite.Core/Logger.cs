/*
 * Appends timestamped lines to a log file in SettingManager.DataFolder, named after the entry
 * assembly. One lock serializes the writers.
 */
using System;
using System.IO;
using System.Reflection;

namespace MediaSuite.Core
{
    /// <summary>
    /// Appends lines to the program's log file in the user's application-data folder.
    /// </summary>
    public static class Logger
    {
        private static readonly object m_lock = new object();
        private static readonly string m_logPath = Path.Combine(SettingManager.DataFolder, (Assembly.GetEntryAssembly()?.GetName().Name ?? "MediaSuite") + ".log");

        public static void WriteLine(string format, params object[] args)
        {
            // With no arguments the format string is written as it stands, so text containing
            // braces needs no escaping.
            string text = (args == null || args.Length == 0) ? format : string.Format(format, args);
            lock (m_lock)
            {
                // IO and access failures are swallowed so that logging does not throw for them.
                // Other exception types still propagate.
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(m_logPath));
                    File.AppendAllText(m_logPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text + Environment.NewLine);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        public static void WriteLine(Exception ex)
        {
            WriteLine("{0}", ex);
        }
    }
}
