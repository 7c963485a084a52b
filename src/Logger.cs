using System;

namespace BelvaTro.Common.Logging
{
    /// <summary>
    /// The server log: one line per entry, with time and level, on standard error.
    /// </summary>
    public static class Logger
    {
        public static void Log(string message)
        {
            Write("INFO", message);
        }

        public static void Debug(string message)
        {
            Write("DEBUG", message);
        }

        public static void Error(string message)
        {
            Write("ERROR", message);
        }

        public static void Error(Exception exc)
        {
            Write("ERROR", exc.ToString());
        }

        private static void Write(string level, string message)
        {
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}", DateTime.Now, level, message);
        }
    }
}
