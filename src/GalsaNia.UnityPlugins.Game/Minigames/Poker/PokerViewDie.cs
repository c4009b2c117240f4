/*
 * Shows the poker minigame's five dice as buttons on a fading panel and lets the player toggle
 * which dice to reroll. Start builds the panel and the buttons, UpdateRoll sets their faces from a
 * PokerRoll, and EnableInput or DisableInput switches clicking. Each click tells the reroll view
 * whether any die is selected. After Stop sets _stopped, the other state-changing calls return
 * immediately. Pause and Resume hide or show the panel and change clickability only while input is
 * enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Effects;

namespace GalsaNia.UnityPlugins.Game.Minigames.Poker
{
	class PokerViewDie : AbstractPokerView
	{
		NinePatch _background;
		PokerRerollView _rerollView;
		List<Button> _dices = new List<Button>();
		/// <summary>
		/// Remembers whether input is enabled, so Resume turns clicking back on only when it was on
		/// before Pause.
		/// </summary>
		bool _input=false;
		bool _stopped = false;

		public PokerViewDie(MgPoker owner):base(owner)
		{
		}

		public override void Start(GuiSystem guiSystem, GuiElementFactory factory)
		{
			base.Start(guiSystem, factory);

			_background = factory.CreatePropertyBound<NinePatch>("Minigames/Poker/DieBackground", _guiSystem.SafeFrame);
			_background.AddShowEffect(EffectFactory.AlphaFadeIn(.5f,true,true));
			_background.AddHideEffect(EffectFactory.AlphaFadeOut(.5f,true,true));
			_background.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Ingame);
			_background.Visible = false;



			_dices.Clear();
			for (int i = 1; i <=5; i++)
			{
				Button b = factory.CreatePropertyBound<Button>("Minigames/Poker/DieBtn",_background);
				b.SetSpecialMode();
				b.AddEffect("focus", new EaseEffect("Scale", 1, 1.2f, 0.1f, false, null));
				b.AddEffect("unfocus", new EaseEffect("Scale", 1.2f, 1, 0.1f, false, null));

				b.BaseWidth = 100;
				b.BaseHeight = 100;
				b.ZDepth=GuiSystem.LayerToZDepth(GuiSystem.Layer.Ingame+200);
				b.OnClicked+= OnDieClicked;
				b.Pickable = false;
				b.Clickable= false;
				// Each die shows face 6 until UpdateRoll is called.
				SetDie(b, 6);

				int w=_background.Width-25;
				// Integer layout: w is the panel width minus 25. With width 525 and a button width
				// of 100, die 1 sits at -250+100-50-15 = -215 and die 5 at 185.
				b.X = (w/-2)+i*(w/5) -(b.Width /2)-15;
					

				_dices.Add(b);
			}
			_background.Show();

			_stopped = false;
		}

		public override void Stop()
		{
			// Makes Stop safe to call twice.
			if (_stopped) return;
			_stopped = true;
			_background.Hide();
			_factory.Destroy(_background); 
			foreach(Button b in _dices)
				_factory.Destroy(b);

			_background = null;
			_dices.Clear();
			base.Stop();
		}
		
		public override void Pause()
		{
			if (_stopped) return;
			_background.Hide();
			if (_input)
			{
				foreach (Button b in _dices)
				{
					b.Clickable = false;
					b.Pickable = false;
				}
			}
		}

		public override void Resume()
		{
			if (_stopped) return;
			_background.Show();
			if (_input)
			{
				foreach (Button b in _dices)
				{
					b.Clickable = true;
					b.Pickable = true;
				}
			}
		}

		public void UpdateRoll(PokerRoll roll)
		{
			if (_stopped) return;
			// Expects five dice and roll positions 0–4. It also clears any selection.
			for (int i = 0; i < 5; i++)
			{
				SetDie(_dices[i], roll.GetRollAt(i));
				_dices[i].Unselect();
			}

		}
		private void SetDie(Button b ,int roll)
		{			
				// The same normal name is given twice, followed by the _s name.
				b.StateNames = new string[] { 
					"dice"+(roll)+"_n", 
					"dice"+roll+"_n", 
					"dice"+roll+"_s"};	
		}

		public override void Show()
		{

		}

		public override bool HasInput()
		{
			return false;
		}

		private void OnDieClicked(object sender, EventArgs args)
		{
			Button b= sender as Button;
			if (b!= null)
			{
				int index= _dices.IndexOf(b);
				if(b.Selected) b.Unselect();
				else b.Select();

				// _rerollView is set only by EnableInput, so clicks must not come before it.
				if(SelectedDices.Count()>0)
					_rerollView.DicesSelected(true);
				else
					_rerollView.DicesSelected(false);
			}
		}

		internal void EnableInput(PokerRerollView view)
		{
			if (_stopped) return;
			_input = true;
			_rerollView = view;
			foreach (Button b in _dices)
			{
				b.Clickable = true;
				b.Pickable = true;
			}
		}
		
		internal void DisableInput()
		{
			if (_stopped) return;
			_input = false;
			foreach (Button b in _dices)
			{
				b.Clickable = false;
				b.Pickable = false;
			}
		}

		/// <summary>
		/// Lazily yields the 0-based indices of the selected dice, and yields nothing after Stop.
		/// </summary>
		internal IEnumerable<int> SelectedDices
		{
			get
			{
				if (_stopped) yield break;
				for (int i = 0; i < _dices.Count; i++)
				{
					if (_dices[i].Selected) yield return i;
				}		
			}
		}
	}
}
