// Stand-in for the outside LORRIVEX.Logging library; it is not that library.
// Every entry is written as one line to standard error.
using System;

namespace LORRIVEX.Logging
{
    public static class ApplicationLogger
    {
        public static void LogDebug(string message) { Write("DEBUG", null, message, null); }

        public static void LogDebug(string category, string message) { Write("DEBUG", category, message, null); }

        public static void LogInformation(string message) { Write("INFO", null, message, null); }

        public static void LogJournal(string category, string message) { Write("JOURNAL", category, message, null); }

        public static void LogError(string message) { Write("ERROR", null, message, null); }

        public static void LogError(string message, Exception exception) { Write("ERROR", null, message, exception); }

        private static void Write(string level, string category, string message, Exception exception)
        {
            string line = string.Format("{0:O} {1}{2} {3}{4}", DateTime.Now, level, category == null ? "" : " [" + category + "]",
                message, exception == null ? "" : " " + exception.GetType().Name + ": " + exception.Message);
            Console.Error.WriteLine(line.Replace(Environment.NewLine, " "));
        }
    }
}
