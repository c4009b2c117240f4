/*
 * Stopwatch: tic stores the current time in one static field, and toc returns the DateTime ticks
 * elapsed since then and clears the field.
 */
using System;

namespace GalsaNia.UnityPlugins.Game.Util
{
    internal static class TimeUtil
    {
        private static Object _tic = null;

        public static void tic()
        {
            _tic = DateTime.Now;
        }

        public static long toc()
        {
            if (_tic != null && _tic is DateTime)
            {
                var toc = DateTime.Now;
                var tic = (DateTime) _tic;
                _tic = null;
                return toc.Ticks - tic.Ticks;
            }

            // Returned when toc runs without a pending tic, including a second toc after the
            // first.
            return -1;
        }
    }
}
