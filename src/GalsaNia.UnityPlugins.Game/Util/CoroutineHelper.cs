/*
 * Coroutine that yields once per frame until the given number of milliseconds of Stopwatch time
 * has passed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Diagnostics;

namespace GalsaNia.UnityPlugins.Game.Util
{
    public class CoroutineHelper
    {
        public static IEnumerator WaitForMiliseconds(int miliseconss)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            // Zero or negative values end the coroutine without yielding.
            while(stopWatch.ElapsedMilliseconds < miliseconss)
                yield return null;
        }
    }
}
