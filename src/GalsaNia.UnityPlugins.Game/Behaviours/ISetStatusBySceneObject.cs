/*
 * Internal contract for setting a single boolean status on a behaviour.
 */
namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    internal interface ISetStatusBySceneObject
    {
        void SetStatus(bool status);
    }
}
