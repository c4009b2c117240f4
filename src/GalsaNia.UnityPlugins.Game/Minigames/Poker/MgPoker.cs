/*
 * Runs a dice poker game between the player and a pirate as a chain of coroutines. StartMinigame
 * resets both rolls, starts the four views, loads the action sequences from the asset pool and
 * launches GameLoopA. Each loop rolls both hands, then alternates calls and accept-or-challenge
 * decisions, and when a bout ends it hands over to the other loop so the side that calls first
 * switches. Every coroutine shares the _state field and leaves as soon as it reads TerminateGame,
 * which StopMinigame sets. Bout results leave the class only as "win" or "lose" events, told from
 * the player's side.
 */
namespace GalsaNia.UnityPlugins.Game.Minigames.Poker
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using GalsaNia.Game.Core.Assets;
    using GalsaNia.Game.Core.Assets.Pools;
    using GalsaNia.UnityPlugins.Game.ApplicationComponents;
    
    /// <summary>
    /// Minigame class for the dice poker minigame against the pirate.
    /// </summary>
    [Minigame("minigames_poker")]
    internal class MgPoker : AbstractMinigame
    {
        /// <summary>
        /// Shared control flag. PlayLoopA and PlayLoopB mark which loop is running. TerminateLoop
        /// is set by a decision that ends the current bout. TerminateGame is set by StopMinigame
        /// and makes every waiting coroutine exit.
        /// </summary>
        protected enum GameState
        {
            Inactive = 0,
            PlayLoopA = 1,
            PlayLoopB = 2,
            TerminateLoop = 3,
            TerminateGame  = 4,
        };

		/// <summary>
		/// Keys into _sequences; each one is bound to one action sequence asset in AssignSequences.
		/// </summary>
		protected enum PokerSequence
		{
			PlayerRolls = 0,
			PirateRolls = 1,
			PirateReRolls = 2,
			PlayerReRolls = 3,
			PlayerYes = 4,
			PlayerNoWin = 5,
			PlayerNoLose = 6,
			PirateYes = 7,
			PirateNoWin = 8,
			PirateNoLose = 9,
		}

		/// <summary>
		/// _viewDie shows the player's dice and reports SelectedDices, _rerollView is the input the
		/// player confirms that selection with, and _viewCall collects the player's call.
		/// </summary>
		private PokerViewDie _viewDie;
		private PokerRerollView _rerollView;
		private PokerViewCall _viewCall;

		/// <summary>
		/// The view decision.
		/// </summary>
		protected PokerViewDecision _viewDecision;
        protected GameState _state = GameState.Inactive;
        /// <summary>
        /// Rebuilt with the same arguments on every StartMinigame, so a restart begins with fresh
        /// rolls.
        /// </summary>
        private PokerRoll _playerRoll = new PokerRoll(6);
        protected PokerRoll _pirateRoll = new PokerRoll(0);
        /// <summary>
        /// Each call is null until that side has called in the current bout. PlayersRoll clears
        /// both, and PirateCall and PlayerCall use the null state to tell an opening call from a
        /// response.
        /// </summary>
        private PokerRollResult? _playerCall = null;
        private PokerRollResult? _pirateCall = null;
		/// <summary>
		/// Filled by AssignSequences. The dictionary indexers in PlaySequence and PlayCallSequence
		/// throw for any key that was not assigned; the call tables hold only Pair through
		/// FiveOfAKind.
		/// </summary>
		private Dictionary<PokerSequence, ActionSequence> _sequences = new Dictionary<PokerSequence, ActionSequence>();
		private Dictionary<PokerRollResult, ActionSequence> _playerCallSequences = new Dictionary<PokerRollResult, ActionSequence>();
		private Dictionary<PokerRollResult, ActionSequence> _pirateCallSequences = new Dictionary<PokerRollResult, ActionSequence>();

		/// <summary>
		/// Creates the views once per instance; each run starts and stops them rather than
		/// recreating them.
		/// </summary>
		public MgPoker(MinigameManager manager) : base(manager)
		{
            this._viewDie = new PokerViewDie(this);
			this._rerollView = new PokerRerollView(this);
			this._viewCall = new PokerViewCall(this);
            this._viewDecision = new PokerViewDecision(this);
		}
		
        public override void StartMinigame()
        {
            base.StartMinigame();
            // Interaction is blocked first so the scene cannot be used while the game runs;
            // StopMinigame lifts the same block.
            Application.GameControl.BlockInteraction(BlockOperations.Minigame);
            this._playerRoll = new PokerRoll(6);
            this._pirateRoll = new PokerRoll(0);

            // Every active PokerDieIdentifier in the loaded scenes is handed to the player's roll
            // so its values can be shown on those dice.
            PokerDieIdentifier[] die = UnityEngine.Object.FindObjectsOfType<PokerDieIdentifier>();

            this._playerRoll.SetVisualization(die);
            
            _viewDie.Start(Application.GuiSystem, Application.GuiElementFactory);
			_rerollView.Start(Application.GuiSystem, Application.GuiElementFactory);
			_viewCall.Start(Application.GuiSystem, Application.GuiElementFactory);
            _viewDecision.Start(Application.GuiSystem, Application.GuiElementFactory);
			// Sequences must be assigned before the loop starts, because the first PlaySequence
			// call looks them up.
			AssignSequences();

            this.Application.RunAsync(this.GameLoopA());//this method should be just called once

        }

        public override void StopMinigame()
        {
            // Setting TerminateGame at the end is what ends the running loop: every coroutine
            // checks it after each wait, and WaitSequenceComplete and WaitInput stop polling once
            // they see it.
            base.StopMinigame();
            this._viewDie.Stop();
			this._rerollView.Stop();
			this._viewCall.Stop();
            this._viewDecision.Stop();

            //turn off MinigameInteraction guardian
            this.Application.GameControl.UnblockInteraction(BlockOperations.Minigame);

            //stop all coroutines and block
            this._state = GameState.TerminateGame;
        }

        public override void Pause()
        {
            this._viewDie.Pause();
			this._rerollView.Pause();
			this._viewCall.Pause();
            this._viewDecision.Pause();
            base.Pause();
        }

        public override void Resume()
        {
            this._viewDie.Resume();
			this._rerollView.Resume();
			this._viewCall.Resume();
            this._viewDecision.Resume();
            base.Resume();
        }
		
		#region GameLoop

        /// <summary>
        /// The main gameloop of a bout in which the pirate calls first
        /// </summary>
		private IEnumerator GameLoopA()
		{
            // Setting the state here also clears a TerminateLoop left by the previous bout;
            // otherwise the first TerminateLoop check would end this loop at once.
            this._state = GameState.PlayLoopA;
            //gameloop
            yield return this.Application.RunAsync(this.PlayersRoll());
            if (this._state == GameState.TerminateGame)
            {
                yield break;
            }

            // Pirate calls, player accepts or challenges, then player calls and pirate accepts or
            // challenges; this repeats until a challenge sets TerminateLoop.
            while (true)
            {
                yield return this.Application.RunAsync(this.PirateCall());
                if (this._state == GameState.TerminateGame)
                {
                    yield break;
                }

                yield return this.Application.RunAsync(this.PlayerDecide());
                if (this._state == GameState.TerminateGame)
                {
                    yield break;
                }

                if (this._state == GameState.TerminateLoop)
                {
                    // The next bout is started without waiting on it and this coroutine ends;
                    // GameLoopB lets the player call first.
                    this.Application.RunAsync(this.GameLoopB());
                    yield break;
                }

                if (this._state == GameState.TerminateGame)
                {
                    yield break;
                }

                // Reached only after the player accepted, so _pirateCall is set and PlayerCall
                // offers a reroll before the player raises.
                yield return this.Application.RunAsync(this.PlayerCall());
                if (this._state == GameState.TerminateGame)
                {
                    yield break;
                }

                yield return this.Application.RunAsync(this.PirateDecide());
                if (this._state == GameState.TerminateLoop)
                {
                    this.Application.RunAsync(this.GameLoopB());
                    yield break;
                }

                if (this._state == GameState.TerminateGame)
                {
                    yield break;
                }
            }
        }

        /// <summary>
        /// The second main gameloop of a bout (Gets only called when a bout ended and a new one shoud be played)
        /// </summary>
		private IEnumerator GameLoopB()
		{
            //set second loop identifier
            this._state = GameState.PlayLoopB;

            //gameloop
            yield return this.Application.RunAsync(this.PlayersRoll());
            if (this._state == GameState.TerminateGame)
            {
                yield break;
            }

            // Same cycle as GameLoopA with the player calling first: player call, pirate decision,
            // pirate call, player decision.
            while (true)
            {
                yield return this.Application.RunAsync(this.PlayerCall());
                if (this._state == GameState.TerminateGame)
                {
                    yield break;
                }

                yield return this.Application.RunAsync(this.PirateDecide());
                if (this._state == GameState.TerminateLoop)
                {
                    // A finished bout hands back to GameLoopA, so the opening caller alternates
                    // from bout to bout.
                    this.Application.RunAsync(this.GameLoopA());
                    yield break;
                }

                if (this._state == GameState.TerminateGame)
                {
                    yield break;
                }

                yield return this.Application.RunAsync(this.PirateCall());
                if (this._state == GameState.TerminateGame)
                {
                    yield break;
                }

                yield return this.Application.RunAsync(this.PlayerDecide());
                if (this._state == GameState.TerminateGame)
                {
                    yield break;
                }     

                //restart first gameloop
                if (this._state == GameState.TerminateLoop)
                {
                    this.Application.RunAsync(this.GameLoopA());
                    yield break;
                }
                if (this._state == GameState.TerminateGame)
                {
                    yield break;
                }
            }
        }
		
        /// <summary>
        /// Starts a bout. Both calls are cleared so the next call counts as an opening one, then
        /// each side rolls and its roll sequence plays. Only the player's dice go to the die view;
        /// the pirate's values are only logged.
        /// </summary>
        protected virtual IEnumerator PlayersRoll()
        {
            //roll pirate dice
            this._playerCall = null;
            this._pirateCall = null;
            this._pirateRoll.Roll();
            yield return this.Application.RunAsync(this.PlaySequence(PokerSequence.PirateRolls));
            if (this._state == GameState.TerminateGame)
            {
                yield break;
            }

            UnityEngine.Debug.Log(this._pirateRoll.ToString());
            
            //roll player dice
            this._playerRoll.Roll();

            yield return this.Application.RunAsync(this.PlaySequence(PokerSequence.PlayerRolls));
            if (this._state == GameState.TerminateGame)
            {
                yield break;
            }

            //update values on view
            this._viewDie.UpdateRoll(this._playerRoll);
            UnityEngine.Debug.Log(this._playerRoll.ToString());
        }

        protected virtual IEnumerator PirateCall()
        {
            PokerRollResult result = this._pirateRoll.GetResult();
            // A player call means the pirate must beat it. If the highest combination the pirate
            // really holds does not exceed that call, the pirate rerolls once by its AI; if the
            // flattened result is still not above the call, it bluffs with a weighted random value
            // greater than the player's call.
            if (this._playerCall.HasValue)
            {
                //should reroll?
                if (this._playerCall.Value >= this.Flaten(result))
                {
                    this._pirateRoll.RerollAi();
                    yield return this.Application.RunAsync(this.PlaySequence(PokerSequence.PirateReRolls));
                    if (this._state == GameState.TerminateGame)
                    {
                        yield break;
                    }
                    UnityEngine.Debug.Log(this._pirateRoll.ToString());
                    result = this._pirateRoll.GetResult();
                    if (this.Flaten(result) <= this._playerCall.Value)
                    {
                        result = this.PickRandom(this._playerCall.Value);
                    }
                }
            }
            else if (result <= PokerRollResult.TwoPair)
            {
                // On an opening call, a hand whose flags compare at or below TwoPair is replaced
                // by a weighted random pick from every value above None.
                result = this.PickRandom(PokerRollResult.None);
            }
			
            // Flattening keeps a single combination, the highest whose bits are all present, so
            // the stored call and the call-sequence lookup use one enum value.
            this._pirateCall = this.Flaten(result);
			yield return this.Application.RunAsync(this.PlayCallSequence(this._pirateCall.Value, false));
            if (this._state == GameState.TerminateGame)
            {
                yield break;
            }
        }

        protected virtual IEnumerator PlayerCall()
        {
            // When the pirate has already called, the player may first pick dice to reroll. Each
            // selected index is rerolled once, and the reroll sequence and view update happen only
            // if at least one die was chosen.
            if (this._pirateCall.HasValue == true)
            {
                this._viewDie.EnableInput(this._rerollView);
                yield return this.Application.RunAsync(this.WaitInput(this._rerollView));
                if (this._state == GameState.TerminateGame)
                {
                    yield break;
                }
                this._viewDie.DisableInput();
                //reroll dice
                bool hasReroll = false;
                foreach (int index in this._viewDie.SelectedDices)
                {
                    this._playerRoll.Reroll(index);
                    hasReroll = true;
                }
                if (hasReroll)
                {
					yield return this.Application.RunAsync(this.PlaySequence(PokerSequence.PlayerReRolls));
                    if (this._state == GameState.TerminateGame)
                    {
                        yield break;
                    }
                    this._viewDie.UpdateRoll(this._playerRoll);
                }
            }

            //show call dialog and wait for input
            this._viewCall.SetMinCall(!this._pirateCall.HasValue ? PokerRollResult.None : this._pirateCall.Value);
            // The call view was given the pirate's call as its minimum, or None on an opening
            // call, and the coroutine waits until it reports input.
            yield return this.Application.RunAsync(this.WaitInput(this._viewCall));
            if (this._state == GameState.TerminateGame)
            {
                yield break;
            }

            // The view's result is stored as the player chose it, without Flaten.
            this._playerCall = this._viewCall.Result;
			yield return this.Application.RunAsync(this.PlayCallSequence(this._playerCall.Value, true));
            if (this._state == GameState.TerminateGame)
            {
                yield break;
            }
        }
        #endregion

		#region Util

        /// <summary>
        /// Convenience method to flaten flag based enum when you want to pick only one flag
        /// </summary>
        /// <returns>Highest set bit representet by its based enum value</returns>
        private PokerRollResult Flaten(PokerRollResult flags)
        {
            // Enum.GetValues sorts values by unsigned magnitude, so walking from the end tests the
            // largest first, and the first value whose bits are all contained in flags is
            // returned. Index 0, the smallest value, is never tested, and None is returned when
            // nothing matches.
            PokerRollResult[] values = (PokerRollResult[])Enum.GetValues(typeof(PokerRollResult));
            for (int i = values.Length - 1; i > 0; i--)
            {
                if ((flags & values[i]) == values[i])
                {
                    return values[i];
                }
            }
            return PokerRollResult.None;
        }

        private PokerRollResult PickRandom(PokerRollResult min)
        {
            // Builds a weighted pool of every value greater than min, where the value at sorted
            // index i is added Length - i times, so smaller results are picked more often. If the
            // enum had eight values with None smallest and min were None, index 1 would appear
            // seven times and index 7 once, out of 28 entries.
            List<PokerRollResult> range = new List<PokerRollResult>();
            PokerRollResult[] values = (PokerRollResult[])Enum.GetValues(typeof(PokerRollResult));
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] > min)
                {                    
                    for (int rep = 0; rep < values.Length - i; rep++)
                    {
                        range.Add(values[i]);
                    }
                }
            }
            // The int overload of Random.Range excludes its upper bound, so index always falls
            // inside the list.
            int index = UnityEngine.Random.Range(0, range.Count);
            return range[index];
        }

        protected virtual IEnumerator PlayerDecide()
        {
            // Yes leads on to PlayerCall with the pirate's call as the minimum; it is disabled
            // against a FiveOfAKind call.
            this._viewDecision.AllowYes(this._pirateCall.Value != PokerRollResult.FiveOfAKind);
            yield return this.Application.RunAsync(this.WaitInput(this._viewDecision));
            if (this._state == GameState.TerminateGame)
            {
                yield break;
            }
            // No challenges the call and ends the bout. The call is checked against the pirate's
            // actual roll: if not every bit of it is present the pirate bluffed and the player
            // wins, otherwise the player loses. The event is sent only if the game was not stopped
            // during the sequence.
            if (this._viewDecision.Result == PokerViewDecision.DecisionResult.No)
            {
                this._state = GameState.TerminateLoop;

                if ((this._pirateCall & this._pirateRoll.GetResult()) != this._pirateCall)
                {
                    yield return this.Application.RunAsync(this.PlaySequence(PokerSequence.PlayerNoWin));
                    if (this._state != GameState.TerminateGame)
                        this.SendEvent("win");
                }
                else
                {
                    yield return this.Application.RunAsync(this.PlaySequence(PokerSequence.PlayerNoLose));
                    if (this._state != GameState.TerminateGame)
                        this.SendEvent("lose");
                }
            }
			else
			{
				yield return this.Application.RunAsync(this.PlaySequence(PokerSequence.PlayerYes));
			}
        }

        private IEnumerator PirateDecide()
        {
            // The float overload of Random.Range includes both ends, so a FiveOfAKind call at 1.0
            // is always challenged, and a call mapped to 0 is challenged only when the draw is
            // exactly 0.
            float chanceForLook = GetChanceForRoll(this._playerCall.Value);
            float value = UnityEngine.Random.Range(0, 1.0f);
            if (value <= chanceForLook)
            {
                this._state = GameState.TerminateLoop;
                // Mirrors PlayerDecide from the pirate's side: a call the player's roll does not
                // contain means the player bluffed and loses.
                if ((this._playerCall & this._playerRoll.GetResult()) != this._playerCall)
                {
                    yield return this.Application.RunAsync(this.PlaySequence(PokerSequence.PirateNoWin));
                    if (this._state != GameState.TerminateGame)
                        this.SendEvent("lose");
                }
                else
                {
                    yield return this.Application.RunAsync(this.PlaySequence(PokerSequence.PirateNoLose));
                    if (this._state != GameState.TerminateGame)
                        this.SendEvent("win");
                }
            }
			else
			{
				yield return this.Application.RunAsync(this.PlaySequence(PokerSequence.PirateYes));
			}
        }

        /// <summary>
        /// Chance that the pirate challenges a player call; any value not listed, such as Pair or
        /// None, gets 0.
        /// </summary>
        private float GetChanceForRoll(PokerRollResult result)
        {
            switch (result)
            {
                case PokerRollResult.TwoPair:
                    return 0.05f;
                case PokerRollResult.ThreeOfAKind:
                    return 0.2f;
                case PokerRollResult.Street:
                    return 0.35f;
                case PokerRollResult.FullHouse:
                    return 0.4f;
                case PokerRollResult.FourOfAKind:
                    return 0.5f;
                case PokerRollResult.FiveOfAKind:
                    return 1.0f;
                default:
                    return 0;
            }
        }
        #endregion

		/// <summary>
		/// Waits for any sequence already playing, starts the one mapped to this step, then waits
		/// for it to finish, so steps never overlap on the shared sequence player.
		/// </summary>
		private IEnumerator PlaySequence(PokerSequence sequence)
		{
			yield return Application.RunAsync(WaitSequenceComplete());
			if (_state == GameState.TerminateGame)
			{
				yield break;
			}
			PlaySequence(_sequences[sequence]);
			yield return this.Application.RunAsync(this.WaitSequenceComplete());
			if (_state == GameState.TerminateGame)
			{
				yield break;
			}
		}

		/// <summary>
		/// Same pattern as PlaySequence, picking the player's or the pirate's call table by the
		/// flag.
		/// </summary>
		private IEnumerator PlayCallSequence(PokerRollResult result, bool player)
		{
			yield return this.Application.RunAsync(this.WaitSequenceComplete());
			if (_state == GameState.TerminateGame)
			{
				yield break;
			}
			if (player)
				PlaySequence(_playerCallSequences[result]);
			else
				PlaySequence(_pirateCallSequences[result]);
			yield return this.Application.RunAsync(this.WaitSequenceComplete());
			if (_state == GameState.TerminateGame)
			{
				yield break;
			}
		}

		/// <summary>
		/// Callers follow it with WaitSequenceComplete, which polls the same player's IsActive to
		/// learn when the sequence is done.
		/// </summary>
		protected void PlaySequence(ActionSequence seq)
		{
			Application.GameContext.SequencePlayer.PlaySequence(seq, -1, true);
		}

		/// <summary>
		/// Polls once per frame until the shared sequence player is idle or the game is stopped, so
		/// a stop never leaves a coroutine stuck here.
		/// </summary>
		protected IEnumerator WaitSequenceComplete()
		{
			while (_state != GameState.TerminateGame && Application.GameContext.SequencePlayer.IsActive)
			{
				yield return null;
			}
		}

		/// <summary>
		/// Shows the view, then polls each frame until it reports input or the game is stopped; the
		/// view is not hidden here.
		/// </summary>
		protected IEnumerator WaitInput(AbstractPokerView view)
		{
			view.Show();
			while (_state != GameState.TerminateGame && view.HasInput() == false)
			{
				yield return null;
			}
		}

		/// <summary>
		/// Runs on every StartMinigame, and each table is cleared first so AssignCallSequence,
		/// which uses Add, never meets keys left from an earlier run.
		/// </summary>
		protected virtual void AssignSequences()
		{
			_sequences.Clear();
			AssignSequence(PokerSequence.PlayerRolls, "sequences_poker_ivo_roll");
			AssignSequence(PokerSequence.PlayerReRolls, "sequences_poker_ivo_reroll");
			AssignSequence(PokerSequence.PlayerYes, "sequences_poker_ivo_decision_yes");
			AssignSequence(PokerSequence.PlayerNoWin, "sequences_poker_ivo_decision_no_win");
			AssignSequence(PokerSequence.PlayerNoLose, "sequences_poker_ivo_decision_no_lose");
			AssignSequence(PokerSequence.PirateRolls, "sequences_poker_pirate_roll");
			AssignSequence(PokerSequence.PirateReRolls, "sequences_poker_pirate_reroll");
			AssignSequence(PokerSequence.PirateYes, "sequences_poker_pirate_decision_yes");
			AssignSequence(PokerSequence.PirateNoWin, "sequences_poker_pirate_decision_no_win");
			AssignSequence(PokerSequence.PirateNoLose, "sequences_poker_pirate_decision_no_lose");
			_playerCallSequences.Clear();
			AssignCallSequence(true, PokerRollResult.Pair, "sequences_poker_ivo_call_pair");
			AssignCallSequence(true, PokerRollResult.TwoPair, "sequences_poker_ivo_call_twopair");
			AssignCallSequence(true, PokerRollResult.ThreeOfAKind, "sequences_poker_ivo_call_threeofakind");
			AssignCallSequence(true, PokerRollResult.Street, "sequences_poker_ivo_call_street");
			AssignCallSequence(true, PokerRollResult.FullHouse, "sequences_poker_ivo_call_fullhouse");
			AssignCallSequence(true, PokerRollResult.FourOfAKind, "sequences_poker_ivo_call_fourofakind");
			AssignCallSequence(true, PokerRollResult.FiveOfAKind, "sequences_poker_ivo_call_fiveofakind");
			_pirateCallSequences.Clear();
			AssignCallSequence(false, PokerRollResult.Pair, "sequences_poker_pirate_call_pair");
			AssignCallSequence(false, PokerRollResult.TwoPair, "sequences_poker_pirate_call_twopair");
			AssignCallSequence(false, PokerRollResult.ThreeOfAKind, "sequences_poker_pirate_call_threeofakind");
			AssignCallSequence(false, PokerRollResult.Street, "sequences_poker_pirate_call_street");
			AssignCallSequence(false, PokerRollResult.FullHouse, "sequences_poker_pirate_call_fullhouse");
			AssignCallSequence(false, PokerRollResult.FourOfAKind, "sequences_poker_pirate_call_fourofakind");
			AssignCallSequence(false, PokerRollResult.FiveOfAKind, "sequences_poker_pirate_call_fiveofakind");
		}

		protected void AssignSequence(PokerSequence type, string assetId)
		{
			// Overwrites an existing entry instead of adding, so assigning the same step again
			// replaces its asset.
			ActionSequencePool pool = PoolManager.Instance.GetPool<ActionSequencePool>();
			if (_sequences.ContainsKey(type))
				_sequences[type] = pool.GetTypedAssetById(assetId);
			else
				_sequences.Add(type, pool.GetTypedAssetById(assetId));
		}

		private void AssignCallSequence(bool player, PokerRollResult result, string assetId)
		{
			// Unlike AssignSequence this uses Add, so each result can be assigned only once per
			// table until the table is cleared.
			ActionSequencePool pool = PoolManager.Instance.GetPool<ActionSequencePool>();
			if (player)
				_playerCallSequences.Add(result, pool.GetTypedAssetById(assetId));
			else
				_pirateCallSequences.Add(result, pool.GetTypedAssetById(assetId));
		}
    }
}
