/*
 * Shows a panel of call buttons, one per hand from Pair to FiveOfAKind, and turns a click into a
 * stored result. Start builds the background and buttons, SetMinCall sets the floor, and Show
 * enables only buttons ranked above it. A click hides the panel and sets the result that HasInput
 * reports and Result returns. Pause and Resume hide and restore the panel while a choice is
 * pending, and after Stop the methods guarded by _stoped return early until Start runs again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace GalsaNia.UnityPlugins.Game.Minigames.Poker
{
  class PokerViewCall : AbstractPokerView
  {
    private GUI.NinePatch                                     _background;

    /// <summary>
    /// Null while a choice is pending.
    /// </summary>
    private PokerRollResult? _result = null;
    /// <summary>
    /// Reading this while _result is null throws InvalidOperationException, so callers check
    /// HasInput first.
    /// </summary>
    public PokerRollResult Result
    { get { return _result.Value; } }

    /// <summary>
    /// Buttons whose rank is not greater than this stay disabled.
    /// </summary>
    private PokerRollResult                                   _min             = PokerRollResult.None;
    /// <summary>
    /// Maps each button back to its rank for the click handler.
    /// </summary>
    private Dictionary<GUI.LabelButton, PokerRollResult>      _buttons         = new Dictionary<GUI.LabelButton, PokerRollResult>();

    /// <summary>
    /// True from Show until a button is clicked; Pause and Resume only act while it is set.
    /// </summary>
    private bool                                              _active          = false;

    private bool                                              _stoped          = false;

    //------------------------------------------------------------------------

    public PokerViewCall(MgPoker owner)
      : base(owner)
    {

    }
    //------------------------------------------------------------------------

    public override void Start(ApplicationComponents.GuiSystem guiSystem, ApplicationComponents.GuiElementFactory factory)
    {
      base.Start(guiSystem, factory);

      _background = _factory.CreatePropertyBound<GUI.NinePatch>("Minigames/Poker/CallBackground", _guiSystem.SafeFrame);
      _background.AddShowEffect(GUI.Effects.EffectFactory.AlphaFadeIn(0.5f, true, true));
      _background.AddHideEffect(GUI.Effects.EffectFactory.AlphaFadeOut(0.5f, true, true));
      _background.ZDepth  = ApplicationComponents.GuiSystem.LayerToZDepth(ApplicationComponents.GuiSystem.Layer.Ingame);
      _background.Visible = false;

      CreateButton(PokerRollResult.Pair);
      CreateButton(PokerRollResult.TwoPair);
      CreateButton(PokerRollResult.ThreeOfAKind);
      CreateButton(PokerRollResult.Street);
      CreateButton(PokerRollResult.FullHouse);
      CreateButton(PokerRollResult.FourOfAKind);
      CreateButton(PokerRollResult.FiveOfAKind);

      _stoped = false;
    }

    //------------------------------------------------------------------------

    private void CreateButton(PokerRollResult roll)
    {
      // Property keys follow the rank's name, so Pair reads "Minigames/Poker/CallPairLbl".
      var lbl = _factory.CreatePropertyBound<GUI.LabelButton>("Minigames/Poker/Call" + roll.ToString() + "Lbl", _background);
      lbl.ZDepth  = ApplicationComponents.GuiSystem.LayerToZDepth(ApplicationComponents.GuiSystem.Layer.Menu);
      lbl.Visible = false;
      lbl.OnClicked += OnCallButtonClicked;

      _buttons.Add(lbl, roll);
    }

    //------------------------------------------------------------------------

    public override void Stop()
    {
      // Keys are copied first so that destroying buttons cannot disturb the dictionary
      // enumeration.
      foreach (var lbl in _buttons.Keys.ToArray()) 
      {
        _factory.Destroy(lbl, false);
      }
      _buttons.Clear();

      _stoped = true;

      base.Stop();
    }

    //------------------------------------------------------------------------

    public override void Pause()
    {
      if (_stoped) return;

      if (_active) 
      {
        _background.Hide(false);

        // Buttons stop taking input while paused, and controller focus is cleared so it does not
        // rest on a hidden button.
        foreach (var lbl in _buttons.Keys)
        {
          lbl.Clickable = false;
          lbl.Pickable  = false;
        }

        if (_guiSystem.IsControllerInput()) _guiSystem.ClearPicking();
      }
    }

    //------------------------------------------------------------------------

    public override void Resume()
    {
      if (_stoped) return;

      if (_active) 
      {
        _background.Show(false);

        foreach (var elem in _buttons)
        {
          // Only ranks above the minimum become usable again; the rest keep the state Pause left
          // them in.
          if (elem.Value > _min) 
          {
            elem.Key.Clickable = true;
            elem.Key.Pickable  = true;
          }
        }

        // Gives controller input a starting selection on the last button in the dictionary's
        // enumeration.
        if (_guiSystem.IsControllerInput()) _guiSystem.PickDrawable(_buttons.Keys.Last());
      }
    }

    //------------------------------------------------------------------------

    internal void SetMinCall(PokerRollResult min)
    {
      if (_stoped) return;

      _min = min;
    }

    //------------------------------------------------------------------------

    public override void Show()
    {
      if (_stoped) return;

      // Clearing the result first makes HasInput false until a new click.
      _result = null;
      _active = true;
      _background.Show(false);

      foreach (var button in _buttons)
      {
        // Enum comparison uses the underlying numeric values, so a higher call means a larger
        // PokerRollResult value.
        if (button.Value > _min)
        {
          button.Key.Enable();
          button.Key.Clickable = true;
          button.Key.Pickable  = true;
        }
        else
        {
          button.Key.Disable();
          button.Key.Clickable = false;
          button.Key.Pickable  = false;
        }
        button.Key.Show(false);
      }

      if (_guiSystem.IsControllerInput()) _guiSystem.PickDrawable(_buttons.Keys.Last());
    }

    //------------------------------------------------------------------------

    private void Hide(PokerRollResult result)
    {
      if (_stoped) return;

      _active = false;

      if (_guiSystem.IsControllerInput()) _guiSystem.ClearPicking();

      foreach (var lbl in _buttons.Keys)
      {
        lbl.Clickable = false;
        lbl.Pickable  = false;
      }

      _background.Hide(false);

      // Storing the rank is what makes HasInput return true.
      _result = result;
    }

    //------------------------------------------------------------------------

    public override bool HasInput()
    {
      return _result != null;
    }

    //------------------------------------------------------------------------

    private void OnCallButtonClicked(object sender, EventArgs e)
    {
      // Ignores senders that are not label buttons.
      if (sender is GUI.LabelButton) Hide(_buttons[sender as GUI.LabelButton]);
    }
  }
}
