/*
 * Base for screen views that keeps the GuiSystem given at construction, builds markup parsers from
 * the view's element factory and that system, and gates actions on game state.
 */
using GalsaNia.UnityPlugins.Game.GUI.Markup;
using UnityEngine;


namespace GalsaNia.UnityPlugins.Game.View
{
    using GalsaNia.UnityPlugins.Game.ApplicationComponents;

    public abstract class AbstractScreenView : AbstractView
    {
        protected GuiSystem GuiSystem { get; private set; }

        public AbstractScreenView(GuiElementFactory guiElementFactory, GuiSystem guiSystem) : base(guiElementFactory)
        {
            this.GuiSystem = guiSystem;
        }

        protected GuiMarkupParser CreateMarkupParser(IGuiMarkupResourceProvider provider)
        {
            return new GuiMarkupParser(this.GuiElementFactory, this.GuiSystem, provider);
        }

        protected bool MayTriggerAction()
        {
            // Actions are allowed only when the book view isn't blocking, the game is Ingame, no
            // scene is loading and the curtain is not down.
            return !this.GuiElementFactory.Application.BookView.IsBlocking() &&
                this.GuiSystem.Application.ApplicationState == ApplicationState.Ingame &&
                !this.GuiSystem.Application.SceneManager.IsLoading &&
                !this.GuiSystem.Curtain.IsDown;
        }
    }
}
