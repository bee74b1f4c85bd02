/*
 * Writes timestamped lines to one shared log file, keeping only levels at or above a threshold
 * that can be changed at run time. Every entry point ends in LogMessage, which holds one static
 * lock while it creates the folder and appends, so writes from different threads do not
 * interleave.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Jalrobex
{
    /// <summary>
    /// Appends entries at or above LoggingLevel to Jalrobex/Perseus.log in the user's application
    /// data folder (~/.config under Mono).
    /// </summary>
    public static class EventLogger
    {
        private static readonly object fileLock = new object();

        public static TraceLevel LoggingLevel { get; set; } = TraceLevel.Warning;

        public static string LogFile { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Jalrobex", "Perseus.log");

        public static void LogInfo(string message)
        {
            LogMessage(message, TraceLevel.Info);
        }

        public static void LogError(string message)
        {
            LogMessage(message, TraceLevel.Error);
        }

        public static void LogMessage(Exception ex)
        {
            LogMessage(ex.ToString(), TraceLevel.Error);
        }

        public static void LogMessage(string message, TraceLevel level)
        {
            // TraceLevel runs Off < Error < Warning < Info < Verbose, so with the default Warning
            // an Error or a Warning is written and an Info is dropped. A message tagged Off is
            // never written.
            if (level == TraceLevel.Off || level > LoggingLevel)
            {
                return;
            }
            try
            {
                lock (fileLock)
                {
                    // CreateDirectory does nothing when the folder already exists, and it restores
                    // the folder if it has been removed.
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                    File.AppendAllText(LogFile, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, level, message, Environment.NewLine));
                }
            }
            catch (IOException)
            {
                // A log that cannot be written must not stop the driver.
            }
        }
    }
}
