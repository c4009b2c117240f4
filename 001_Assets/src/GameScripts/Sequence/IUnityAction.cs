using GalsaNia.Game.Core.Sequences.Instructions;


namespace GalsaNia.UnityPlugins.Game.Sequence
{
    internal interface IUnityAction
    {
        void SetApplication(AbstractGameApplication application);
    }
}
