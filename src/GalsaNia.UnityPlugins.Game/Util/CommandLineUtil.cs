/*
 * Looks up flags and their values in the process's command-line arguments by exact match.
 */
using System;

namespace GalsaNia.UnityPlugins.Game.Util
{
    public static class CommandLineUtil
    {
        /// <summary>
        /// Returns the argument after the key: for the arguments game.exe -level 3,
        /// GetValue("-level") gives "3". Throws ArgumentException if the key is absent or is the
        /// last argument.
        /// </summary>
        public static string GetValue(string argument)
        {
            string[] args = Environment.GetCommandLineArgs();

            int index = GetIndexOf(argument, args);

            if (args.Length > index + 1)
                return args[index + 1];
            else
                throw new ArgumentException("the command line argument '" + argument + "' has no value");
        }

        public static int GetIndexOf(string key, string[] args)
        {
            int index = Array.IndexOf(args, key);

            if (index < 0)
                throw new ArgumentException("the command line argument '" + key + "' was not found");
 
            return index;
        }

        /// <summary>
        /// Only tests that the key occurs; no value after it is required.
        /// </summary>
        public static bool HasValue(string key)
        {
            string[] args = Environment.GetCommandLineArgs();
            return Array.Exists(args, arg => arg == key);
        }
    }
}
