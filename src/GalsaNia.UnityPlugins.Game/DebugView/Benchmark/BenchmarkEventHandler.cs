/*
 * Callback signature that delivers a BenchmarkData instance to its subscribers.
 */
namespace GalsaNia.UnityPlugins.Game.DebugView.Benchmark
{
    public delegate void BenchmarkEventHandler(BenchmarkData data);
}
