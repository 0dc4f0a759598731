// Stand-in for Jotunn's logger, which can't be had here: one console line a message, with its level.
using System;

namespace Jotunn
{
    public static class Logger
    {
        public static void LogInfo(object data) => Console.WriteLine("[Info   :     Jotunn] " + data);

        public static void LogWarning(object data) => Console.WriteLine("[Warning:     Jotunn] " + data);
    }
}
