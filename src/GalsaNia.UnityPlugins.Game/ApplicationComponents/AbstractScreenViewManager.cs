/*
 * Base view manager that builds screen views by reflection, passing the application's
 * GuiElementFactory and GuiSystem to each view's constructor.
 */
using GalsaNia.UnityPlugins.Game.View;
using System;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    [RequireApplicationComponent(typeof(GuiSystem))]
    public abstract class AbstractScreenViewManager : AbstractViewManager
    {
        public AbstractScreenViewManager(AbstractGameApplication application) : base(application)
        {
        }

        protected override T InstantiateView<T>()
        {
            // T needs a public constructor taking those two arguments, otherwise
            // Activator.CreateInstance throws.
            return Activator.CreateInstance(typeof(T), Application.GuiElementFactory, Application.GuiSystem) as T;
        }
    }
}
