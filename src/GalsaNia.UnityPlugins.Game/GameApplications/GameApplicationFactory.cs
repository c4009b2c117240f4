/*
 * Always creates the Android game application.
 */
namespace GalsaNia.UnityPlugins.Game.GameApplications
{
    public class GameApplicationFactory
    {
        public static AbstractGameApplication CreateInstance()
        {
            return new AndroidGameApplication();
        }
    }
}
