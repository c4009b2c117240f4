/*
 * Writes a message to the Unity console, prefixed with the sender's type name and the current
 * time, through the Debug call that matches the level.
 */
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Util
{
    public static class UnityLogger
    {
        public enum Level {Info, Warning, Error, Exeption}

        public static void Log(object sender, object message, Level level = Level.Info)
        {
            // The prefix has the form "[SenderType][long time pattern, then ten-thousandths of a
            // second] message".
            var msg = string.Format("[{0}][{1:T} {1:ffff}] {2}", sender.GetType().Name, System.DateTime.Now, message);
            switch(level)
            {
                case Level.Info:
                    Debug.Log(msg);
                    break;
                case Level.Warning:
                    Debug.LogWarning(msg);
                    break;
                case Level.Error:
                    Debug.LogError(msg);
                    break;
                case Level.Exeption:
                    // For this level the formatted text is not used. Only the message, cast to
                    // Exception, is logged.
                    Debug.LogException(message as Exception);
                    break;
            }
        }
    }
}
