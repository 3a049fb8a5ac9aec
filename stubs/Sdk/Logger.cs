// Stand-in for the host SDK's logger: writes each entry to standard error.
using System;

namespace Evritra.VantageService.Utilities.LogUtil
{
    public static class Logger
    {
        public enum Level
        {
            Info,
            Warn,
            Error
        }

        public static void Log(Level level, string message)
        {
            Console.Error.WriteLine($"[{level}] {message}");
        }

        public static void Warn(string message)
        {
            Log(Level.Warn, message);
        }

        public static void Error(string message)
        {
            Log(Level.Error, message);
        }
    }
}
