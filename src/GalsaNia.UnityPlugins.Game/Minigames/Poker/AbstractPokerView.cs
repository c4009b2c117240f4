/*
 * Base class for poker minigame views. Each view is bound to its MgPoker owner at construction,
 * receives the GUI system and element factory in Start and drops them in Stop. Subclasses can
 * therefore rely on _guiSystem and _factory only between those two calls.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.Minigames.Poker
{
	abstract class AbstractPokerView
	{
		protected MgPoker _owner;
		protected GuiSystem _guiSystem;
		protected GuiElementFactory _factory;

		public abstract void Show ();
		public abstract bool HasInput();
		public abstract void Pause();
		public abstract void Resume();

		public AbstractPokerView (MgPoker owner)
		{
			_owner = owner;
		}

		public virtual void Start (GuiSystem guiSystem, GuiElementFactory factory)
		{
			_guiSystem = guiSystem;
			_factory = factory;
		}

		public virtual void Stop ()
		{
			_guiSystem = null;
			_factory = null;
		}
	}
}
