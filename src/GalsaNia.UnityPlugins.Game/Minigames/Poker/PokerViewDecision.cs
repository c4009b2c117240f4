/*
 * Yes/no prompt for the poker minigame: Show opens a background with Yes and No buttons and clears
 * the previous answer, and a click hides it and records the choice. The owner polls HasInput
 * before reading Result. Pause and Resume hide and restore an open prompt, and AllowYes can
 * disable the Yes button. After Stop destroys the elements, every state-changing method returns
 * immediately. With controller input, the No button takes focus whenever the prompt opens.
 */
using System;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;

namespace GalsaNia.UnityPlugins.Game.Minigames.Poker
{
	internal class PokerViewDecision : AbstractPokerView
	{
		public enum DecisionResult
		{
			Yes, No
		}

		private NinePatch _background;
		private LabelButton _yesButton;
		private LabelButton _noButton;
		
		/// <summary>
		/// True from Show until a click, so Pause and Resume only affect an open prompt.
		/// </summary>
		private bool _active = false;
		private bool _yesAllowed = false;
		private DecisionResult? _result = null;
		/// <summary>
		/// Throws InvalidOperationException while no answer is recorded; check HasInput first.
		/// </summary>
		public DecisionResult Result { get { return _result.Value; } }

		private bool _stoped = false;

		public PokerViewDecision(MgPoker owner) : base(owner)
		{
		}

		public override void Start(GuiSystem guiSystem, GuiElementFactory factory)
		{
			base.Start(guiSystem, factory);

			// Both buttons are created with the background as parent, and every element starts
			// invisible.
			_background = factory.CreatePropertyBound<NinePatch>("Minigames/Poker/DecisionBg", _guiSystem.SafeFrame);
			_background.AddShowEffect(EffectFactory.AlphaFadeIn(0.5f, true, true));
			_background.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f, true, true));
			_background.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Ingame);
			_background.Visible = false;

			_yesButton = _factory.CreatePropertyBound<LabelButton>("Minigames/Poker/YesLbl", _background);
			_yesButton.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Menu);
			_yesButton.Visible = false;
			_yesButton.OnClicked += OnYesButtonClicked;

			_noButton = _factory.CreatePropertyBound<LabelButton>("Minigames/Poker/NoLbl", _background);
			_noButton.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Menu);
			_noButton.Visible = false;
			_noButton.OnClicked += OnNoButtonClicked;

			_stoped = false;
        }

        public override void Stop()
        {
            _factory.Destroy(_background, false);
            _factory.Destroy(_yesButton, false);
            _factory.Destroy(_noButton, false);

			// Set before base.Stop so that later Pause, Resume, Show, AllowYes or Hide calls never
			// touch the destroyed elements.
			_stoped = true;
			base.Stop();
        }

        public override void Pause()
        {
			if (_stoped)
				return;

            if (_active)
            {
                _background.Hide(false);

                _noButton.Pickable = false;
                _noButton.Clickable = false;

                if (_yesAllowed)
                {
                    _yesButton.Pickable = false;
                    _yesButton.Clickable = false;
                }

                // With controller input, focus is cleared so no hidden button stays picked.
                if (_guiSystem.IsControllerInput ())
                    _guiSystem.ClearPicking ();
            }
        }

        public override void Resume()
        {
			if (_stoped)
				return;

            if (_active)
            {
                _background.Show(false);

                _noButton.Pickable = true;
                _noButton.Clickable = true;

                // Yes is only touched when allowed, so a button disabled by AllowYes stays
                // non-clickable through Resume.
                if (_yesAllowed)
                {
                    _yesButton.Pickable = true;
                    _yesButton.Clickable = true;
                }

                if (_guiSystem.IsControllerInput ())
                    _guiSystem.PickDrawable(_noButton);
            }
        }

		public void AllowYes(bool value)
		{
			if (_stoped)
				return;

			_yesAllowed = value;

			if (!value)
			{
				_yesButton.Disable();
				_yesButton.Pickable = false;
				_yesButton.Clickable = false;
			}
			else
			{
				_yesButton.Enable();
				_yesButton.Pickable = true;
				_yesButton.Clickable = true;
			}
		}

		public override void Show()
		{
			if (_stoped)
				return;

			_active = true;
			// Clearing the answer makes HasInput false until the next click.
			_result = null;
            _background.Show(false);
            _yesButton.Show(false);
            _noButton.Show(false);

            // Both buttons become clickable here regardless of AllowYes, so AllowYes(false) must
            // be called after Show to keep Yes inert.
            _yesButton.Pickable = true;
            _yesButton.Clickable = true;

            _noButton.Pickable = true;
            _noButton.Clickable = true;

            if (_guiSystem.IsControllerInput ())
                _guiSystem.PickDrawable(_noButton);
		}

		/// <summary>
		/// Removes input and hides the background before recording the answer, then marks the
		/// prompt inactive so Pause and Resume leave it alone.
		/// </summary>
		private void Hide(DecisionResult result)
		{
			if (_stoped)
				return;

            if (_guiSystem.IsControllerInput ())
                _guiSystem.ClearPicking ();

            _background.Hide(false);

            _yesButton.Pickable = false;
            _yesButton.Clickable = false;

            _noButton.Pickable = false;
            _noButton.Clickable = false;

			_result = result;
			_active = false;
		}

		public override bool HasInput()
		{
			return _result.HasValue;
		}

		private void OnYesButtonClicked(object sender, EventArgs e)
		{
			Hide(DecisionResult.Yes);
		}

		private void OnNoButtonClicked(object sender, EventArgs e)
		{
			Hide(DecisionResult.No);
		}
    }
}
