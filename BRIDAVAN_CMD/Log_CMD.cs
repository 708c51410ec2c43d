using System;
using Zalvalio;

namespace BRIDAVAN_CMD
{
    /// <summary>
    /// Console log of the run: each line is printed with its code and kept in Logs for the report.
    /// </summary>
    public static class Log_CMD
    {
        private static readonly object LockLogs = new object();

        public static string Logs { get; private set; } = "";

        public static void FormatLogger(MessageCode code, string message)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + code + "] " + message;
            lock (LockLogs)
            {
                Console.WriteLine(line);
                Logs += line + Environment.NewLine;
            }
        }
    }
}
