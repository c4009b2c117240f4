/*
 * Overlay in the poker minigame that shows a background panel with one button, whose label reads
 * keep or reroll depending on DicesSelected, and waits for the player to press it. Show activates
 * it, a click hides it again, and HasInput reports true once it is inactive. Pause and Resume only
 * change elements while the view is active. Every method that touches the elements returns early
 * after Stop, because Stop destroys them. With controller input the button is picked on show and
 * picking is cleared on hide.
 */
using System;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;

namespace GalsaNia.UnityPlugins.Game.Minigames.Poker
{	
	class PokerRerollView : AbstractPokerView
	{
		NinePatch _background;
		LabelButton _rerollButton;

		bool _active = false;
		bool _stoped = false;

		public PokerRerollView(MgPoker owner) : base(owner)
		{			
		}

		public override void Start(GuiSystem guiSystem, GuiElementFactory factory) 
		{
			base.Start(guiSystem, factory);

			_background = _factory.CreatePropertyBound<NinePatch>("Minigames/Poker/RerollBackground", _guiSystem.SafeFrame);			
			_background.AddShowEffect(EffectFactory.AlphaFadeIn(0.5f, true, true));
			_background.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f, true, true));
			_background.Visible = false;
			_background.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Ingame);

			// The button is created inside the background panel and drawn on the higher Menu
			// layer.
			_rerollButton = _factory.CreatePropertyBound<LabelButton>("Minigames/Poker/RerollLbl", _background);
			_rerollButton.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Menu);
			_rerollButton.Visible = false;			
			_rerollButton.OnClicked += OnButtonClicked;

			_stoped = false;
		}

		public override void Stop() 
		{
			_factory.Destroy(_rerollButton, false);			
			_factory.Destroy(_background, false);
			
			_stoped = true;
			base.Stop();
		}

		public override void Pause() 
		{
			if(_stoped)
				return;

			if(_active) {
				_background.Hide(false);
				_rerollButton.Pickable = false;
				_rerollButton.Clickable = false;

				if(_guiSystem.IsControllerInput())
					_guiSystem.ClearPicking();
			}
			
		}

		public override void Resume() 
		{
			if(_stoped)
				return;

			if(_active) {
				_background.Show(false);
				_rerollButton.Pickable = true;
				_rerollButton.Clickable = true;

				if(_guiSystem.IsControllerInput())
					_guiSystem.PickDrawable(_rerollButton);
			}
			
		}

		public override void Show() 
		{
			if(_stoped)
				return;

			_active = true;
			// Each Show starts with the keep label until DicesSelected(true) switches it.
			DicesSelected(false);

			_background.Show(false);
			_rerollButton.Pickable = true;
			_rerollButton.Clickable = true;
			_rerollButton.Show(false);

			if(_guiSystem.IsControllerInput())
				_guiSystem.PickDrawable(_rerollButton);
		}

		private void Hide()
		{
			if(_stoped)
				return;

			if(_guiSystem.IsControllerInput())
				_guiSystem.ClearPicking();

			_active = false;
			_background.Hide(false);
			_rerollButton.Pickable = false;
			_rerollButton.Clickable = false;
		}

		public override bool HasInput() 
		{
			// True whenever the overlay is not waiting for a click, including before the first
			// Show.
			return !_active;				
		}

		private void OnButtonClicked(object sender, EventArgs e)
		{
			Hide();
		}
		
		internal void DicesSelected(bool selected)
		{
			if(_stoped)
				return;

			if(selected)
				_rerollButton.LocaKey = "texts_mg_poker_reroll_reroll";
			else
				_rerollButton.LocaKey = "texts_mg_poker_reroll_keep";

		}	
	}	
}
