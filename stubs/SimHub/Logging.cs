// Stand-in for the host's log: each call writes one line with its level to the console. The
// real host program is not rebuilt here.
using System;

namespace SimHub.Logging
{
    public static class Current
    {
        public static void Info(string message) => Write("INFO", message);

        public static void Warn(string message) => Write("WARN", message);

        public static void Error(string message) => Write("ERROR", message);

        private static void Write(string level, string message) => Console.WriteLine(level + " " + message);
    }
}
