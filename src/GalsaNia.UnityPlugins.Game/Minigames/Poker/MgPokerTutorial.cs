/*
 * Tutorial variant of the poker minigame that wraps base phases with one-shot tutorial sequences.
 * Every phase awaits its steps through Application.RunAsync and stops as soon as _state becomes
 * TerminateGame. _playedSequences keeps a bit for each tutorial already shown, so each plays at
 * most once per StartMinigame. _firstDecision turns the first decision into a tutorial step and
 * fixes the pirate's roll before it. AssignSequences must fill _tutorialSequences before any phase
 * runs, since PlayTutorialSequence looks its key up directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;

namespace GalsaNia.UnityPlugins.Game.Minigames.Poker
{
    [Minigame("minigames_poker_tutorial")]
    class MgPokerTutorial : MgPoker
    {
        [Flags]
        enum PokerTutorialSequences
        {
            None = 0,
            RulesBase = 1 << 0,
            RulesCall1 = 1 << 1,
            RulesCall2 = 1 << 2,
            RulesReroll = 1 << 3,
            PlayerNoTutorial = 1 << 4,
            PlayerYesTutorial = 1 << 5
        }

        PokerTutorialSequences _playedSequences = PokerTutorialSequences.None;
        Dictionary<PokerTutorialSequences, ActionSequence> _tutorialSequences = new Dictionary<PokerTutorialSequences, ActionSequence>();
        bool _firstDecision = true;

        public MgPokerTutorial(MinigameManager manager) : base(manager) { }

        public override void StartMinigame()
        {
            // Reset before base starts, so a restarted game shows the tutorials again.
            _playedSequences = PokerTutorialSequences.None;
            _firstDecision = true;
            base.StartMinigame();
        }

        protected override IEnumerator PlayersRoll()
        {
            yield return Application.RunAsync(PlayTutorialSequence(PokerTutorialSequences.RulesBase));
            
            if (_state == GameState.TerminateGame)
                yield break;

            yield return Application.RunAsync(base.PlayersRoll());

            if (_state == GameState.TerminateGame)
                yield break;

            // _firstDecision stays true until PlayerDecide first runs, so only rolls before the
            // first decision are replaced with these fixed values.
            if (_firstDecision)
                _pirateRoll.FakeRoll(new int[5] { 1, 1, 1, 2, 2 });
        }

        protected override IEnumerator PirateCall()
        {
            yield return Application.RunAsync(PlayTutorialSequence(PokerTutorialSequences.RulesCall1));

            if (_state == GameState.TerminateGame)
                yield break;

            yield return Application.RunAsync(base.PirateCall());

            if (_state == GameState.TerminateGame)
                yield break;

            yield return Application.RunAsync(PlayTutorialSequence(PokerTutorialSequences.RulesCall2));
        }

        protected override IEnumerator PlayerDecide()
        {
            // The first decision waits for the player's answer on the decision view and shows the
            // matching tutorial instead of running the base decision. Later decisions use the base
            // behaviour.
            if (_firstDecision)
            {
                _firstDecision = false;

                yield return Application.RunAsync(WaitInput(_viewDecision));

                if (_state == GameState.TerminateGame)
                    yield break;

                if (_viewDecision.Result == PokerViewDecision.DecisionResult.No)
                    yield return Application.RunAsync(PlayTutorialSequence(PokerTutorialSequences.PlayerNoTutorial));
                else
                    yield return Application.RunAsync(PlayTutorialSequence(PokerTutorialSequences.PlayerYesTutorial));

            }
            else
                yield return Application.RunAsync(base.PlayerDecide());
        }

        protected override IEnumerator PlayerCall()
        {
            yield return Application.RunAsync(PlayTutorialSequence(PokerTutorialSequences.RulesReroll));

            if (_state == GameState.TerminateGame)
                yield break;

            yield return Application.RunAsync(base.PlayerCall());
        }

        IEnumerator PlayTutorialSequence(PokerTutorialSequences seq)
        {
            // With mask 3, RulesCall1 gives 3 & 2 = 2, so it is skipped.
            if ((_playedSequences & seq) == 0)
            {
                // Marked before waiting, so a second request made during the wait does not play it
                // again.
                _playedSequences |= seq;

                // Lets any sequence already running finish before the tutorial starts.
                yield return Application.RunAsync(WaitSequenceComplete());

                if (_state == GameState.TerminateGame)
                    yield break;

                // Throws KeyNotFoundException if AssignSequences has not registered this key.
                PlaySequence(_tutorialSequences[seq]);
                yield return Application.RunAsync(WaitSequenceComplete());
            }
            else
                yield break;
        }

        protected override void AssignSequences()
        {
            base.AssignSequences();
            
            // Cleared first because Dictionary.Add throws on a duplicate key, so a second call
            // would otherwise fail.
            _tutorialSequences.Clear();

            //Same sequences with different speech bubbles
            AssignSequence(PokerSequence.PlayerNoWin, "sequences_poker_tutoria_no_win");
            AssignSequence(PokerSequence.PlayerNoLose, "sequences_poker_tutoria_no_lose");

            AssignTutorialSequence(PokerTutorialSequences.RulesBase, "sequences_poker_tutorial_base");
            AssignTutorialSequence(PokerTutorialSequences.RulesCall1, "sequences_poker_tutorial_call_1");
            AssignTutorialSequence(PokerTutorialSequences.RulesCall2, "sequences_poker_tutorial_call_2");
            AssignTutorialSequence(PokerTutorialSequences.RulesReroll, "sequences_poker_tutorial_reroll");

            AssignTutorialSequence(PokerTutorialSequences.PlayerNoTutorial, "sequences_poker_tutorial_decision_no");
            AssignTutorialSequence(PokerTutorialSequences.PlayerYesTutorial, "sequences_poker_tutorial_decision_yes");
        }

        private void AssignTutorialSequence(PokerTutorialSequences type, string assetId)
        {
            var pool = PoolManager.Instance.GetPool<ActionSequencePool>();

            _tutorialSequences.Add(type, pool.GetTypedAssetById(assetId));
        }
    }
}
