/*
 * Appends exception and error lines to a file for each day. Write builds the file name from the
 * folder and prefix set by SetLogFile and the current date. One lock serialises appends from
 * concurrent callers.
 */
using System;
using System.IO;

namespace Tools
{
    /// <summary>
    /// Appends dated lines to the log file of the day, PREFIX + yyyyMMdd + ".log", in the folder
    /// given to SetLogFile. Before SetLogFile nothing is written.
    /// </summary>
    public static class Logger
    {
        private static readonly object LockFile = new object();
        private static string LogFolder;
        private static string LogPrefix;

        public static void SetLogFile(string folder, string prefix)
        {
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
            LogFolder = folder;
            LogPrefix = prefix;
        }

        public static void Log(Exception ex)
        {
            Log(ex, 0);
        }

        public static void Log(Exception ex, int level)
        {
            // The level only shows in the label, e.g. EXCEPTION(2).
            Write("EXCEPTION(" + level + ")", ex.ToString());
        }

        public static void Error(string message)
        {
            Write("ERROR", message);
        }

        private static void Write(string kind, string message)
        {
            // Until SetLogFile has run, every line is silently dropped.
            if (LogFolder == null)
                return;
            // One timestamp serves both the file name and the line, so a line written at midnight
            // lands in the file of its own date.
            DateTime now = DateTime.Now;
            lock (LockFile)
            {
                File.AppendAllText(Path.Combine(LogFolder, LogPrefix + now.ToString("yyyyMMdd") + ".log"),
                    now.ToString("yyyy-MM-dd HH:mm:ss") + " " + kind + " " + message + Environment.NewLine);
            }
        }
    }
}
