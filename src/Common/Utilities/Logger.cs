/*
 * Formats each message as a local timestamp with milliseconds, the level and the text, and writes
 * it with one WriteLine to standard error; Debug and Error differ only in the level label.
 */
using System;

namespace zenroTia.Common.Utilities
{
    /// <summary>Writes one line per message, with time and level, on standard error.</summary>
    public static class Logger
    {
        public static void Debug(string message)
        {
            Write("DEBUG", message);
        }

        public static void Debug(string message, Exception ex)
        {
            Write("DEBUG", message + " " + ex);
        }

        /// <summary>
        /// ex must not be null, since ToString is called on it directly.
        /// </summary>
        public static void Debug(Exception ex)
        {
            Write("DEBUG", ex.ToString());
        }

        public static void Error(string message)
        {
            Write("ERROR", message);
        }

        private static void Write(string level, string message)
        {
            Console.Error.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + message);
        }
    }
}
