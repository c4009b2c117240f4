/*
 * Lets created actions receive the factory's data binding factory.
 */
using GalsaNia.StateChart.Engine;


namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    public interface IScriptableAction
    {
        void SetBinding(IDataBindingFactory bindingFactory);
    }
}
