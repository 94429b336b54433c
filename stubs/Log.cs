// Stand-in for the outside logging assembly that the library's using line names: only the
// members the library calls, each writing its message as one line, with its level, to standard
// error.
using System;

namespace Lx.CSharp.Common.Log
{
    public static class Log
    {
        public static void LogException(Exception e)
        {
            Write("ERROR", e.GetType().FullName + ": " + e.Message);
        }

        public static void LogInfo(string message)
        {
            Write("INFO", message);
        }

        internal static void Write(string level, string message)
        {
            Console.Error.WriteLine("[" + level + "] " + message.Replace("\r", " ").Replace("\n", " "));
        }
    }

    public static class TestLog
    {
        public static void LogDebug(string message)
        {
            Log.Write("DEBUG", message);
        }
    }
}
