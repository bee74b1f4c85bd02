// Stand-in for the ASCOM Platform's ASCOM.Utilities (Util, TraceLogger, Profile), which no registry
// serves. The Profile keeps its values per user across runs, as the Windows registry keeps them: in
// ASCOM/Profile.txt under the user's application-data folder (~/.config under Mono).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ASCOM.Utilities
{
    public class Util : IDisposable
    {
        public void Dispose() { }
    }

    /// <summary>
    /// Appends "time identifier message" lines to ASCOM/Logs/&lt;type&gt;.txt while Enabled.
    /// </summary>
    public class TraceLogger : IDisposable
    {
        private readonly string file;

        public TraceLogger(string logFileName, string logFileType)
        {
            file = string.IsNullOrEmpty(logFileName)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ASCOM", "Logs", logFileType + ".txt")
                : logFileName;
        }

        public bool Enabled { get; set; }

        public void LogMessage(string identifier, string message)
        {
            if (!Enabled) return;
            lock (this)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.AppendAllText(file, string.Format("{0:HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, identifier, message, Environment.NewLine));
            }
        }

        public void Dispose() { Enabled = false; }
    }

    /// <summary>
    /// Values are keyed by device type, driver id, sub key and name; the file holds one
    /// "key TAB value" line each and is read again on every call, so all programs see one store.
    /// </summary>
    public class Profile : IDisposable
    {
        private static readonly object fileLock = new object();
        internal static string StoreFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ASCOM", "Profile.txt");

        public Profile() { }

        public Profile(bool ignoreExceptions) { }

        public string DeviceType { get; set; } = "Telescope";

        public string GetValue(string driverId, string name, string subKey, string defaultValue)
        {
            lock (fileLock)
            {
                return Read().TryGetValue(Key(driverId, name, subKey), out string value) ? value : defaultValue;
            }
        }

        public void WriteValue(string driverId, string name, string value)
        {
            lock (fileLock)
            {
                var values = Read();
                values[Key(driverId, name, string.Empty)] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(StoreFile));
                File.WriteAllLines(StoreFile, values.Select(v => v.Key + "\t" + v.Value));
            }
        }

        public void Dispose() { }

        private string Key(string driverId, string name, string subKey)
        {
            return DeviceType + "/" + driverId + "/" + subKey + "/" + name;
        }

        private static Dictionary<string, string> Read()
        {
            var values = new Dictionary<string, string>();
            if (File.Exists(StoreFile))
            {
                foreach (var line in File.ReadAllLines(StoreFile))
                {
                    int tab = line.IndexOf('\t');
                    if (tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1);
                }
            }
            return values;
        }
    }
}
