/*
 * Static logging entry point for the core: the three public methods each map to a level and pass
 * the message to the Callback delegate, and messages are dropped while no callback is set.
 */
namespace GalsaNia.Game.Core
{
    public class GameCoreLogger
    {
        public enum CoreLogLevel
        {
            Debug,
            Waning,
            Error
        }

        public delegate void LoggerCallback(CoreLogLevel logLevel, string mgs);

        public static LoggerCallback Callback;

        public static void Log(string msg)
        {
            Log(CoreLogLevel.Debug, msg);
        }

        public static void LogWarning(string msg)
        {
            Log(CoreLogLevel.Waning, msg);
        }

        public static void LogError(string msg)
        {
            Log(CoreLogLevel.Error, msg);
        }

        private static void Log(CoreLogLevel level, string msg)
        {
            if (Callback != null)
                Callback(level, msg);
        }
    }
}
