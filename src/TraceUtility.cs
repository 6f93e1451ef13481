using System;
using System.Diagnostics;

namespace Utility
{
    /// <summary>
    /// The program's log: each line goes to the console in its colour, and through Trace so that
    /// the windowed program still shows it to a debugger.
    /// </summary>
    public static class TraceUtility
    {
        private static readonly object consoleLock = new object();

        /// <param name="color">a ConsoleColor cast to int</param>
        /// <param name="withTime">whether the time is put before the line</param>
        public static void WriteLine(string message, int color, bool withTime)
        {
            if (withTime)
                message = string.Format("[{0:HH:mm:ss}] {1}", DateTime.Now, message);
            lock (consoleLock)
            {
                Console.ForegroundColor = (ConsoleColor)color;
                Console.WriteLine(message);
                Console.ResetColor();
            }
            Trace.WriteLine(message);
        }
    }
}
