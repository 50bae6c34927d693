// Stand-in for the SimpleLog logger, which no package serves: only the members that
// TracksDeamon calls. Every entry is appended to SimpleLog.log in the working directory.
using System;
using System.IO;

namespace TracksDeamon
{
    public static class SimpleLog
    {
        public enum Severity { Info, Warning, Exception }

        public static string FileName = Path.Combine(Directory.GetCurrentDirectory(), "SimpleLog.log");

        private static readonly object fileLock = new object();

        public static void Info(string message, bool useBackgroundTask)
        {
            Log(message, Severity.Info, useBackgroundTask, 0);
        }

        public static void Warning(string message, bool useBackgroundTask)
        {
            Log(message, Severity.Warning, useBackgroundTask, 0);
        }

        public static void Log(Exception exception, bool useBackgroundTask, int framesToSkip)
        {
            Log(exception.ToString(), Severity.Exception, useBackgroundTask, framesToSkip);
        }

        // The entry is written at once; useBackgroundTask and framesToSkip change nothing here.
        public static void Log(string message, Severity severity, bool useBackgroundTask, int framesToSkip)
        {
            lock (fileLock)
            {
                File.AppendAllText(FileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + severity + " " + message + Environment.NewLine);
            }
        }
    }
}
