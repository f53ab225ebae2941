/*
 * Writes messages to the console through one shared instance, with a text color by kind: yellow
 * for warnings, green for success, white for plain messages and red for errors. Each method sets
 * the foreground color and leaves it set, so later console output keeps that color until something
 * changes it.
 */
using System;

namespace zenririx.SPApps.Common.ServerUtilities.Logger
{
    public class ConsoleLogger : IBuilderLogger
    {
        #region private code

        // Private constructor, disallows instantiation
        private ConsoleLogger() { } 

        #endregion private code

        #region internals
        /// <summary>
        /// Created once when the type is initialized, and the private constructor makes this the
        /// only instance.
        /// </summary>
        private static readonly ConsoleLogger _instance = new ConsoleLogger();

        /// <summary>
        /// Returns singleton instance of Console Logger
        /// </summary>
        public static ConsoleLogger GetInstance()
        {
            return _instance;
        }


        public void LogWarning(string message)
        {
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine(message);
        }

        public void LogSuccess(string message)
        {
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine(message);
        }

        public void LogMessage(string message)
        {
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine(message);
        }

        public void LogError(string message)
        {
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine(message);
        }
        #endregion //internals

    }
    
}
