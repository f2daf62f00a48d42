/*
 * Holds two process-wide switches, both false until set, and writes console log lines only while
 * logging is on.
 */
using System;

namespace PriroTec.Persistence
{
    public class Logger
    {
        private static bool isActive;
        private static bool useConnectionFallback;

        public static void WriteLine(string log)
        {
            if (IsActive)
            {
                // Each line starts with the local time to the millisecond, e.g. 14:03:07.042->
                // Connection opened.
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff")+"-> " + log);
            }
        }

        /// <summary>
        /// Get/Set Logger IsActive
        /// </summary>
        public static bool IsActive
        {
            get
            {
                return isActive;
            }
            set
            {
                isActive = value;
            }
        }

        /// <summary>
        /// Get/Set Use Connection Fallback
        /// </summary>
        public static bool UseConnectionFallback
        {
            // PersistanceConnection.Connect reads this to decide whether a failed open gets its
            // single retry.
            get
            {
                return useConnectionFallback;
            }
            set
            {
                useConnectionFallback = value;
            }
        }
    }
}
