

/*
 * Internal contract for handing a sequence action its AbstractGameApplication instance.
 */
namespace GalsaNia.UnityPlugins.Game.Sequence
{
    internal interface IUnityAction
    {
        void SetApplication(AbstractGameApplication application);
    }
}
