/*
 * Serializable min/max pair with a flag. GetRandomRange returns Unity's Random.Range float between
 * min and max and does not read enabeld.
 */
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Util
{
    [Serializable]
    public class MinMaxEnabled
    {
        public bool enabeld;
        public float min;
        public float max;

        public float GetRandomRange()
        {
            return UnityEngine.Random.Range(min,max);
        }
    }
}
