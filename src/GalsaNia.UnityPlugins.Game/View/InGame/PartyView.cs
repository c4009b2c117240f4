/*
 * Shows one button per non-hidden party member on the in-game screen and lets the player activate
 * a character by clicking or with the controller trigger axis. OnGameContextChanged moves the
 * party and control subscriptions from the old context to the new one. Party events create, fade
 * out or rebuild buttons in _members, which maps each button to its character. The strip is shown
 * only while more than one button exists, and activation is skipped while interaction is blocked
 * or MayTriggerAction refuses it.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Assets.Sequence;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util.EventArguments;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using static GalsaNia.UnityPlugins.Game.ApplicationComponents.Config;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;
using GalsaNia.UnityPlugins.Game.Image;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TextAsset = UnityEngine.TextAsset;

namespace GalsaNia.UnityPlugins.Game.View.InGame
{
	public class PartyView : AbstractScreenView
	{
		#region Constants

		/// <summary>
		/// Buttons are drawn at this scale and ease up to 1 while picked, then back down when
		/// unpicked or clicked.
		/// </summary>
		private const float MEMBER_SCALE = 0.8f;
		private const int MEMBER_WIDTH = 138;
		private const int MEMBER_HEIGHT = 147;
		private const int MARGIN = 0;
		#endregion

		#region Private Members

		private bool _vislible = true;
		/// <summary>
		/// Maps each member button to its character; it holds only non-hidden characters, and its
		/// count decides whether the strip is shown.
		/// </summary>
		private Dictionary<Button, Character> _members = new Dictionary<Button, Character>();
		private bool _interactable = true;
		private Party _party;
		#endregion

		#region Constructor

		public PartyView(GuiElementFactory guiElementFactory, GuiSystem guiSystem) :
			base(guiElementFactory, guiSystem)
		{
		}
		#endregion

		#region Init

		public override void Init()
		{
			UpdateInput();
		}

		private void UpdateInput()
		{
			// The axis handler is attached only for controller input and detached otherwise, and
			// this is reapplied when the input setting changes.
			if (GuiSystem.IsControllerInput()) GuiElementFactory.Application.InputManager.OnTriggerAxisChanged += OnTriggerAxisChangedHandler;
			else GuiElementFactory.Application.InputManager.OnTriggerAxisChanged -= OnTriggerAxisChangedHandler;
		}

		private void OnTriggerAxisChangedHandler(float y)
		{
			if (_party == null) return;
			// With an empty party the modulo in SelectNextCharacter would divide by zero, so the
			// axis is ignored.
			if (_party.CurrentCharsCount == 0) return;
			if (y > 0) SelectNextCharacter();
			else SelectPrevCharacter();
		}

		private void SelectPrevCharacter()
		{
			int currIndex = GetActiveCharacterIndex();
			// Wraps backwards: with three characters, index 0 becomes 3 and then 2, the last one.
			// With no active character, -1 becomes -2 and SelectCharacter ignores it.
			if (currIndex == 0) currIndex = _party.CurrentCharsCount;
			currIndex--;
			SelectCharacter(currIndex);
		}

		private void SelectNextCharacter()
		{
			int currIndex = GetActiveCharacterIndex();
			// Wraps forwards: with three characters, index 2 becomes 3 % 3 = 0; with no active
			// character, -1 becomes 0.
			int nextIndex = ++currIndex % _party.CurrentCharsCount;
			SelectCharacter(nextIndex);
		}

		/// <summary>
		/// Gets the index of the active character.
		/// </summary>
		/// <returns>The active character index.</returns>
		private int GetActiveCharacterIndex()
		{
			return Array.IndexOf(_party.CurrentChars.ToArray(), GetActiveCharacter());
		}

		/// <summary>
		/// Gets the active character.
		/// </summary>
		/// <returns>The active character.</returns>
		private Character GetActiveCharacter()
		{
			foreach (Character character in _party.CurrentChars)
			{
				if (_party.IsActiveCharacter(character)) return character;
			}
			return null;
		}

		/// <summary>
		/// Selects the character.
		/// </summary>
		/// <param name="index">Index.</param>
		private void SelectCharacter(int index)
		{
			// Out-of-range indices and blocked interaction are dropped silently; ToArray gives
			// index access to CurrentChars.
			if (_interactable && MayTriggerAction() && index >= 0 && index < _party.CurrentCharsCount) ActivateCharacter(_party.CurrentChars.ToArray()[index]);
		}
		#endregion

		#region Show & Hide

		public override void Show()
		{
			// Acts only on a change of visibility. On showing, the selection is refreshed first,
			// and the active character's button gets full saturation while the others get half.
			if (!_vislible)
			{
				_vislible = true;
				UpdateActiveState();
				foreach (KeyValuePair<Button, Character> pair in _members)
				{
					pair.Key.Show();
					pair.Key.Saturation = _party.IsActiveCharacter(pair.Value) ? 1 : 0.5f;
				}
			}
		}

		public override void Hide()
		{
			if (_vislible)
			{
				_vislible = false;
				foreach (Drawable drawable in _members.Keys) drawable.Hide();
			}
		}
		#endregion

		#region Event Handler

		public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
		{
			base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);

			// Handlers must leave the old party and control before _party is replaced; otherwise
			// the old party would keep calling this view.
			if (oldContext != null)
			{
				(oldContext as UnityGameContext).CurrentCharacterChanged -= OnCurrentCharacterChangedHandler;
				oldControl.InteractableChanged -= OnInteractableChanged;

				_party.PartyChanged -= OnPartyChangedHandler;
				_party.CharacterAdded -= OnCharacterAddedHandler;
				_party.CharacterRemoved -= OnCharacterRemovedHandler;
				_party = null;

				Hide();
			}

			if (newContext != null)
			{
				_party = newContext.Party;
				_party.CharacterAdded += OnCharacterAddedHandler;
				_party.CharacterRemoved += OnCharacterRemovedHandler;
				_party.PartyChanged += OnPartyChangedHandler;
				(newContext as UnityGameContext).CurrentCharacterChanged += OnCurrentCharacterChangedHandler;
				newControl.InteractableChanged += OnInteractableChanged;

				ShowIfRequired();
			}
		}

		public override void OnConfigChanged(ConfigData oldConfig, ConfigData newConfig)
		{
			base.OnConfigChanged(oldConfig, newConfig);
			if (oldConfig.Input != newConfig.Input) UpdateInput();
		}

		private void OnCurrentCharacterChangedHandler(string newCharacterId, string oldCharacterId, string targetSceneId)
		{
			// The selection is refreshed only while visible, because Show refreshes it when the
			// strip appears later.
			if(_vislible) UpdateActiveState();
			HideIfNotRequired();
		}

		private void UpdateActiveState()
		{
			foreach (KeyValuePair<Button, Character> pair in _members)
			{
				Button button = pair.Key;
				if (_party.IsActiveCharacter(pair.Value))
				{
					// The active character's button stays selected and can't be picked; every
					// other button becomes pickable.
					button.Pickable = false;
					button.Select();
				}
				else
				{
					button.Pickable = true;
					button.Unselect();
				}
			}
		}

		private void OnPartyChangedHandler(object sender, EventArgs e)
		{
			// Rebuilds all buttons from the current characters. An empty party keeps the existing
			// buttons and only hides the strip when at most one is left.
			if(_party != null && _party.CurrentCharsCount > 0)
			{
				foreach (Button button in _members.Keys)
				{
					if(_vislible) button.Hide(false);
					GuiElementFactory.Destroy(button, false);
				}
				_members.Clear();

				foreach(Character character in _party.CurrentChars)
				{
					CreateMember(character);
				}
			}
			HideIfNotRequired();
		}

		private void OnCharacterAddedHandler(object sender, AssetEventArgs e)
		{
			if(e.Asset is Character)
			{
				Character character = e.Asset as Character;
				CreateMember(character);
				ShowIfRequired();
			}
		}

		private void CreateMember(Character character)
		{
			// Hidden characters get no button, so the member count and the positions count visible
			// members only.
			if (!_party.IsHiddenCharacter(character))
			{
				Button member = GuiElementFactory.Create<Button>(Name + "/Button", GuiSystem.SafeFrame);
				member.ToolTipLocaKey = "party_" + character.Id;
				member.VOrigin = Container.VerticalAlignment.Center;
				member.HOrigin = Container.HorizontalAlignment.Center;
				member.Y = 73;
				member.BaseWidth = MEMBER_WIDTH;
				member.BaseHeight = MEMBER_HEIGHT;
				member.Scale = MEMBER_SCALE;
				// Buttons are placed side by side in order of creation: the third one (count 2)
				// lands at 138 * 2 + 69 = 345.
				member.X = MEMBER_WIDTH * _members.Count + 69;
				member.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Ingame);
				member.OnClicked += OnButtonClickedHandler;
				member.OnPicked += OnButtonPickedHandler;
				member.OnEffectDone += OnButtonEffectDoneHandler;
				member.AddShowEffect(EffectFactory.AlphaFadeIn(0.5f, false, true));
				member.AddHideEffect(EffectFactory.AlphaFadeOut(0.5f, false, true));
				member.AddEffect("picked", new EaseEffect("Scale", MEMBER_SCALE, 1, 0.1f, false));
				member.AddEffect("unpicked", new EaseEffect("Scale", 1, MEMBER_SCALE, 0.1f, false));
				member.Pickable = false;
				member.ImageAtlas = new ImageAtlas(LoadResource<Texture2D>("Party/characters"), LoadResource<TextAsset>("Party/characters.txa").bytes);
				// The state name prefix is the id after its first underscore. An id without one
				// keeps its full text, because IndexOf returns -1 and the substring starts at 0.
				string name = character.Id.Substring(character.Id.IndexOf("_") + 1);
				member.StateNames = new string[] { name + "_n", name + "_n", name + "_a" };
				if (_vislible) member.Show();
				else member.Visible = false;
				_members.Add(member, character);
			}
		}

		public void ShowIfRequired()
		{
			// The strip appears only with two or more buttons; with one or none it stays hidden.
			if (_members.Count > 1) Show();
		}

		public void HideIfNotRequired()
		{
			if (_members.Count <= 1) Hide();
		}

		private void OnCharacterRemovedHandler(object sender, AssetEventArgs e)
		{
			Button member = FindMemberButton(e.Asset as Character);
			if (member != null)
			{
				// The button leaves _members at once, but it is destroyed only after its "remove"
				// fade ends. Unhooking the click first keeps a fading button from reaching the
				// _members lookup in OnButtonClickedHandler, where it is no longer a key.
				member.OnClicked -= OnButtonClickedHandler;
				member.AddEffect("remove", EffectFactory.AlphaFadeOut(0.5f, false, true));
				member.StartEffect("remove");
				_members.Remove(member);
				HideIfNotRequired();
			}
		}

		private Button FindMemberButton(Character character)
		{
			foreach (KeyValuePair<Button, Character> pair in _members) if (pair.Value == character) return pair.Key;
			return null;
		}

		private void OnButtonEffectDoneHandler(object sender, ItemEventArgs<string> args)
		{
			Drawable button = sender as Drawable;
			string name = args.Value;
			// Only the end of the removal fade destroys the button; after that, the remaining
			// buttons slide over to close the gap.
			if (name == "remove")
			{
				button.OnEffectDone -= OnButtonEffectDoneHandler;
				GuiElementFactory.Destroy(button, false);
				UpdatePositions();
			}
		}

		private void UpdatePositions()
		{
			int i = 0;
			int value;
			foreach (Drawable drawable in _members.Keys)
			{
				// Uses the same layout as CreateMember, in the enumeration order of _members; only
				// buttons whose X differs get a 0.5 second move effect.
				value = MEMBER_WIDTH * i++ + 69;
				if (drawable.X != value)
				{
					drawable.AddEffect("move", new EaseEffect("X", drawable.X, value, 0.5f, false));
					drawable.StartEffect("move");
				}
			}
		}

		private void OnButtonClickedHandler(object sender, EventArgs args)
		{
			if (sender is Button)
			{
				Button member = sender as Button;
				// The button eases back to its base scale whether or not activation is allowed.
				member.StartEffect("unpicked");
				Character character = _members[member];
				if (_interactable && MayTriggerAction()) ActivateCharacter(character);
			}
		}

		private void OnButtonPickedHandler(object sender, ItemEventArgs<bool> args)
		{
			if (sender is Button)
			{
				Button member = sender as Button;
				member.StartEffect(args.Value ? "picked" : "unpicked");
			}
		}

		/// <summary>
		/// Activates the character.
		/// </summary>
		/// <param name="character">Character.</param>
		private static void ActivateCharacter(Character character)
		{
			character.GetLogic().Send("character.Activate", null);
		}

		private void OnInteractableChanged(object sender, InteractionBlockEventArgs args)
		{
			// Caches whether interaction is allowed; clicks and the trigger axis check this flag
			// before activating.
			_interactable = args.MayInteract(BlockOperations.None);
		}
		#endregion
	}
}
