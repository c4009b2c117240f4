/*
 * Load request advanced by calling Update, which reports a bool result.
 */
namespace GalsaNia.UnityPlugins.Game.ResourceData
{
    public interface LoadRequest
    {
        bool Update();
    }
}
