using System.Collections.Generic;
using System.Linq;
using GalsaNia.Game.Core.Assets.Sequence;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.Game.Core.Game;
using GalsaNia.StateChart.Engine;

namespace GalsaNia.Game.Core.Assets
{
    /// <summary>
    /// A sequence of actions. The kape structure is the main line of actions, the triggers
    /// (kage structure) start actions when others start, end, succeed, fail, after a delay or on an event.
    /// Actions are activated in sync groups; the sequence is done when nothing is active or pending.
    /// </summary>
    public class ActionSequence : Asset
    {
        /// <summary>
        /// Kape structure actions, in structure order. The first one is the start action when no
        /// start id is set.
        /// </summary>
        private List<SeqAction> actions = new List<SeqAction>();
        /// <summary>
        /// Actions outside the main line. They still take part in id lookup, free-id search, sync
        /// groups and Start/Destroy.
        /// </summary>
        private List<SeqAction> additionalActions = new List<SeqAction>();
        private List<KapeTrigger> triggers = new List<KapeTrigger>();
        private string startActionId;

        private GameContext context;
        private List<SeqAction> activeActions = new List<SeqAction>();
        private List<SeqActionSyncGroup> pendingSyncGroups = new List<SeqActionSyncGroup>();
        /// <summary>
        /// Every action that has activated since Start, even after it left activeActions. A delayed
        /// trigger keeps counting after its input action has finished.
        /// </summary>
        private HashSet<SeqAction> startedActions = new HashSet<SeqAction>();
        private bool skipAll;

        public ActionSequence()
        {
            Owner = new AssetRef();
            Status = ActionSequenceStatus.Unedited;
            PreSequences = new List<ConditionedActionSequence>();
            PostSequences = new List<ConditionedActionSequence>();
        }

        #region Properties

        /// <summary>
        /// The logic that plays this sequence
        /// </summary>
        public AssetLogic Caller { get; set; }

        public AssetRef HandItem { get; set; }

        public AssetRef TargetItem { get; set; }

        /// <summary>
        /// The asset this sequence belongs to; scripts and conditions run for it
        /// </summary>
        public AssetRef Owner { get; set; }

        public string InteractionEvent { get; set; }

        public int SpeechFileId { get; set; }

        public ActionSequenceStatus Status { get; set; }

        public IActionSequenceMeta Meta { get; set; }

        public bool HasKageStructure { get; set; }

        public List<ConditionedActionSequence> PreSequences { get; private set; }

        public List<ConditionedActionSequence> PostSequences { get; private set; }

        /// <summary>
        /// true while the sequence plays in another channel than the main channel
        /// </summary>
        public bool IsBackgroundSequence { get; private set; }

        /// <summary>
        /// A sequence may be interupted by the player if all its actions may be.
        /// </summary>
        public bool IsInteruptible
        {
            // All is true on an empty sequence, so a sequence without actions counts as
            // interruptible.
            get { return GetActions().All(a => a.IsInteruptable); }
        }

        public bool Done
        {
            // A delayed trigger still counting keeps the sequence from being done even when
            // nothing is active or pending.
            get { return activeActions.Count == 0 && pendingSyncGroups.Count == 0 && !triggers.Exists(IsWaiting); }
        }

        public List<SeqAction> ActiveActions
        {
            get { return activeActions; }
        }

        public IEnumerable<SeqAction> PendingActions
        {
            get { return pendingSyncGroups.SelectMany(g => g.Actions); }
        }

        public IEnumerable<SeqActionSyncGroup> PendingSyncGroups
        {
            get { return pendingSyncGroups; }
        }

        #endregion

        #region Structure

        public void Add(SeqAction action)
        {
            if (string.IsNullOrEmpty(action.Id))
            {
                action.Id = GetFreeActionId();
            }
            actions.Add(action);
        }

        public void AddAdditionalAction(SeqAction action)
        {
            if (string.IsNullOrEmpty(action.Id))
            {
                action.Id = GetFreeActionId();
            }
            additionalActions.Add(action);
        }

        public void AddTrigger(KapeTrigger trigger)
        {
            triggers.Add(trigger);
        }

        public void ClearTriggers()
        {
            foreach (KapeTrigger trigger in triggers)
            {
                trigger.Destroy();
            }
            triggers.Clear();
        }

        public void SetStartAction(string actionId)
        {
            startActionId = actionId;
        }

        public string GetStartActionId()
        {
            return startActionId;
        }

        /// <summary>
        /// Orders the kape structure actions as the ids are listed.
        /// </summary>
        public void SortByStructure(List<string> actionIds)
        {
            // Ids missing from the list get IndexOf -1 and sort first. OrderBy is stable, so those
            // keep their previous relative order.
            actions = actions.OrderBy(a => actionIds.IndexOf(a.Id)).ToList();
        }

        public IEnumerable<KapeTrigger> GetTrigger()
        {
            return triggers;
        }

        /// <summary>
        /// All actions: those of the kape structure, then the additional ones.
        /// </summary>
        public SeqAction[] GetActions()
        {
            return actions.Concat(additionalActions).ToArray();
        }

        public SeqAction[] GetKapeStructureActions()
        {
            return actions.ToArray();
        }

        public SeqAction GetActionById(string id)
        {
            // The first match wins, and kape structure actions come before additional ones.
            return actions.Concat(additionalActions).FirstOrDefault(a => a.Id == id);
        }

        public List<SeqAction> GetActionByGroupId(string groupId)
        {
            return actions.Concat(additionalActions).Where(a => a.SyncGroup == groupId).ToList();
        }

        /// <summary>
        /// This is the lowest unused "a&lt;n&gt;" from 1 up. With a1 and a3 present, the result is
        /// a2.
        /// </summary>
        public string GetFreeActionId()
        {
            int i = 1;
            while (GetActionById("a" + i) != null)
            {
                i++;
            }
            return "a" + i;
        }

        /// <summary>
        /// Number of triggers that start the given action.
        /// </summary>
        public int GetInputTriggerCount(SeqAction action)
        {
            // Contains counts a trigger once, even if it lists the action more than once.
            return triggers.Count(t => t.OutputActions != null && t.OutputActions.Contains(action));
        }

        /// <summary>
        /// The actions activated when the sequence starts: the start action and its sync group.
        /// </summary>
        public List<SeqAction> GetInitialActions()
        {
            SeqAction start = GetStartAction();
            if (start == null)
            {
                return new List<SeqAction>();
            }
            // An action without a sync group starts alone. Otherwise every action of its group in
            // both lists starts with it.
            if (string.IsNullOrEmpty(start.SyncGroup))
            {
                return new List<SeqAction> { start };
            }
            return GetActionByGroupId(start.SyncGroup);
        }

        public List<SeqAction> GetPreloadActions()
        {
            return GetActions().Where(a => a.Preload).ToList();
        }

        private SeqAction GetStartAction()
        {
            if (!string.IsNullOrEmpty(startActionId))
            {
                return GetActionById(startActionId);
            }
            // A start id that matches no action yields null, and then nothing starts.
            return actions.FirstOrDefault();
        }

        #endregion

        #region Pre- and postsequences

        /// <summary>
        /// Adds the presequences whose condition holds (each with its own pre- and postsequences).
        /// </summary>
        public void GetPreSequences(ref List<ActionSequence> sequences)
        {
            foreach (ConditionedActionSequence cseq in PreSequences)
            {
                AddConditionedSequence(cseq, ref sequences);
            }
        }

        /// <summary>
        /// Adds the postsequences whose condition holds (each with its own pre- and postsequences).
        /// </summary>
        public void GetPostSequences(ref List<ActionSequence> sequences)
        {
            foreach (ConditionedActionSequence cseq in PostSequences)
            {
                AddConditionedSequence(cseq, ref sequences);
            }
        }

        private void AddConditionedSequence(ConditionedActionSequence cseq, ref List<ActionSequence> sequences)
        {
            ActionSequence seq = cseq.Sequence.ReferencedAsset as ActionSequence;
            if (seq == null)
            {
                return;
            }
            // The condition is evaluated against the data instance of Owner. A null condition
            // always adds the sequence.
            if (cseq.Condition != null && !StateChartPool.GetDefaultDataModel().EvaluateCondition(cseq.Condition, null, new DataInstanceId<string>(Owner.AssetId)))
            {
                return;
            }
            // The resulting order is this sequence's own presequences, then the sequence itself,
            // then its postsequences.
            seq.GetPreSequences(ref sequences);
            sequences.Add(seq);
            seq.GetPostSequences(ref sequences);
        }

        #endregion

        #region Playing

        public void Start(GameContext context, int channel)
        {
            this.context = context;
            IsBackgroundSequence = channel != ActionSequencePlayer.MAIN_CHANNEL;
            activeActions.Clear();
            pendingSyncGroups.Clear();
            startedActions.Clear();
            skipAll = false;

            // Every action and trigger is reset before anything is prepared, so a replayed
            // sequence starts from scratch.
            foreach (SeqAction action in GetActions())
            {
                action.OwnerSequence = this;
                action.Reset();
            }
            foreach (KapeTrigger trigger in triggers)
            {
                trigger.Reset();
            }

            SeqAction start = GetStartAction();
            if (start != null)
            {
                // Start only queues the start action. Activation happens in Update, when its sync
                // group checks its actions.
                Prepare(new List<SeqAction> { start });
            }
        }

        /// <summary>
        /// Called by a trigger: its actions (or their sync groups) wait for activation.
        /// </summary>
        public void Prepare(List<SeqAction> outputs)
        {
            foreach (SeqAction action in outputs)
            {
                // An ungrouped action gets a group of its own each time it is prepared. A grouped
                // action adds its group only once, however many triggers prepare it.
                if (string.IsNullOrEmpty(action.SyncGroup))
                {
                    pendingSyncGroups.Add(new SeqActionSyncGroup(this, action));
                }
                else if (!pendingSyncGroups.Exists(g => g.Id == action.SyncGroup))
                {
                    pendingSyncGroups.Add(new SeqActionSyncGroup(this, action.SyncGroup));
                }
            }
        }

        /// <summary>
        /// Called by a sync group once all its actions may activate.
        /// </summary>
        public void Activate(List<SeqAction> group)
        {
            foreach (SeqAction action in group)
            {
                // An action whose Activate returns false is neither started nor active.
                if (action.Activate(context))
                {
                    startedActions.Add(action);
                    activeActions.Add(action);
                    // After SkipAll, every newly activated action is skipped at once.
                    if (skipAll)
                    {
                        action.Skip();
                    }
                }
            }
        }

        public void Update(int milliseconds)
        {
            // Only delayed triggers whose input action has started advance their clock.
            foreach (KapeTrigger trigger in triggers.FindAll(IsWaiting))
            {
                trigger.Update(milliseconds);
            }

            // This iterates a snapshot because groups are removed inside the loop. Groups prepared
            // while it runs are first checked on the next Update.
            foreach (SeqActionSyncGroup group in pendingSyncGroups.ToArray())
            {
                group.CheckActions();
                if (group.Done)
                {
                    pendingSyncGroups.Remove(group);
                }
            }

            foreach (SeqAction action in activeActions.ToArray())
            {
                if (!action.Done) // an action done when it started is not updated
                    action.Update(milliseconds);
                if (action.Done)
                {
                    activeActions.Remove(action);
                    action.Deactivate();
                }
            }
        }

        /// <summary>
        /// Skips the active actions (those that may be skipped).
        /// </summary>
        public void Skip()
        {
            foreach (SeqAction action in activeActions.ToArray())
            {
                action.Skip();
            }
        }

        /// <summary>
        /// Skips the active actions and every action activated from now on.
        /// </summary>
        public void SkipAll()
        {
            skipAll = true;
            Skip();
        }

        public void Abort()
        {
            // Abort leaves skipAll and the triggers as they are; Start resets them.
            foreach (SeqAction action in activeActions.ToArray())
            {
                action.Abort();
            }
            activeActions.Clear();
            pendingSyncGroups.Clear();
            startedActions.Clear();
        }

        public void Destroy()
        {
            // Aborting first means active actions get Abort before Destroy.
            Abort();
            foreach (SeqAction action in GetActions())
            {
                action.Destroy();
            }
            context = null;
            Caller = null;
        }

        public void SendSequenceEvent(string evt)
        {
            // An event reaches only triggers whose input action is currently active, and then
            // every active action.
            foreach (KapeTrigger trigger in triggers.ToArray())
            {
                if (activeActions.Contains(GetActionById(trigger.InputId)))
                {
                    trigger.EventSent(evt);
                }
            }
            foreach (SeqAction action in activeActions.ToArray())
            {
                action.EventSent(evt);
            }
        }

        /// <summary>
        /// A delayed trigger whose input action has started waits until its delay has passed.
        /// </summary>
        private bool IsWaiting(KapeTrigger trigger)
        {
            // An input id that matches no action gives null, which is never in startedActions, so
            // such a trigger never waits.
            return trigger.Type == TriggerType.Delayed && !trigger.Done && startedActions.Contains(GetActionById(trigger.InputId));
        }

        #endregion

        public override bool UsesAsset(Asset a)
        {
            return GetActions().Any(action => action.UsesAsset(a))
                || PreSequences.Concat(PostSequences).Any(cseq => cseq.Sequence.ReferencedAsset == a)
                || base.UsesAsset(a);
        }

        public override void ReplaceId(string oldId, string newId)
        {
            foreach (SeqAction action in GetActions())
            {
                action.ReplaceId(oldId, newId);
            }
            foreach (ConditionedActionSequence cseq in PreSequences.Concat(PostSequences))
            {
                // Only the sequence references are renamed here; action contents and the base
                // asset handle their own ids.
                if (cseq.Sequence.AssetId == oldId)
                {
                    cseq.Sequence.AssetId = newId;
                }
            }
            base.ReplaceId(oldId, newId);
        }
    }
}
