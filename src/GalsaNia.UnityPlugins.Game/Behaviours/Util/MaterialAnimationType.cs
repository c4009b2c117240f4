/*
 * Kinds of material property animation: a float value or a color.
 */
namespace GalsaNia.UnityPlugins.Game.Behaviours.Util
{
    public enum MaterialAnimationType
    {
        Float,
        Color
    }
}
