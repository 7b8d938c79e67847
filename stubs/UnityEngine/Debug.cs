// Stand-in for Unity's Debug: each message is one line on Console.Out; warnings and errors are
// marked "Warning: " and "Error: ". Nothing is written while logger.logEnabled is false.
using System;

namespace UnityEngine
{
    public interface ILogger
    {
        bool logEnabled { get; set; }
    }

    public static class Debug
    {
        class Logger : ILogger
        {
            public bool logEnabled { get; set; } = true;
        }

        public static ILogger logger { get; } = new Logger();

        public static void Log(object message)
        {
            if (logger.logEnabled)
            {
                Console.Out.WriteLine(message);
            }
        }

        public static void LogWarning(object message)
        {
            if (logger.logEnabled)
            {
                Console.Out.WriteLine("Warning: " + message);
            }
        }

        public static void LogError(object message)
        {
            if (logger.logEnabled)
            {
                Console.Out.WriteLine("Error: " + message);
            }
        }
    }
}
