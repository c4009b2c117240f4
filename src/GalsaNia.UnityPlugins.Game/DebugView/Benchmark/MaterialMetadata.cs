/*
 * A plain holder with one settable Name string, which starts out null.
 */
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView.Benchmark
{
    public class MaterialMetadata
    {
        public String Name { get; set; }
    }
}
