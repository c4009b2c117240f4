/*
 * Plays action sequences in integer channels, each channel a queue whose head is the running
 * sequence. PlaySequence empties a channel's queue and starts the new head at once, while
 * EnqueueSequence appends behind a running head. Both expand a sequence into its pre-sequences,
 * itself and its post-sequences, all sharing its caller. Update must be called repeatedly: it
 * updates each head and, once the head is done, stops it and starts the next. Only the main
 * channel drives the active and blocking flags, whose changes are announced through the two
 * events, and becoming inactive also clears blocking.
 */
using System;
using System.Collections.Generic;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.Game.Core.Events;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.Game.Core.Game
{
    /// <summary>
    /// Represents a ActionSequencePlayer which is responsible to play 
    /// ActionSequences in specified channels.
    /// </summary>
    /// <remarks>
    /// The supported channels are defined by integer ids. Some channel ids are 
    /// determined by this class, but any other integer number can be used as
    /// a channel id.
    /// The following channel ids have a special meaning:
    ///   MAIN_CHANNEL (id = -1): This is the main channel used for the main 
    ///     game sequences (only the visualisation sequences are played in a
    ///     different channel that may disturb the main game progress if 
    ///     played here).
    /// </remarks>
    public class ActionSequencePlayer : GameComponent
    {
        ////////////////////////////////////////////
        // Definitions
        ////////////////////////////////////////////

        /// <summary>
        /// A delegate for the SequencePlayerActiveChanged Event
        /// </summary>
        public delegate void SequencePlayerActiveChanged(object sender, SequencePlayerActiveChangedEventArgs e);
        /// <summary>
        /// A delegate for the SequencePlayerBlockingChanged Event
        /// </summary>
        public delegate void SequencePlayerBlockingChanged(object sender, SequencePlayerBlockingChangedEventArgs e);

        ////////////////////////////////////////////
        // Constants
        ////////////////////////////////////////////

        /// <summary>
        /// Defines the id of the main channel 
        /// </summary>
        public const int MAIN_CHANNEL = -1;

        ////////////////////////////////////////////
        // Members
        ////////////////////////////////////////////
        protected Dictionary<int, Queue<ActionSequence>> sequenceQueues;
        /// <summary>
        /// Optional listener told when sequences start and stop; null means no notification, and
        /// Destroy sets it back to null.
        /// </summary>
        private ISequencePlayerLogger logger;

        /// <summary>
        /// active is true while the main channel has work; blocking is true while the main head is
        /// not interruptible or was requested as blocking. Only SetActive and SetBlocking write
        /// them, so the events fire only on real changes.
        /// </summary>
        private bool active;
        private bool blocking;

        ////////////////////////////////////////////
        // Events
        ////////////////////////////////////////////

        public EventUtil<SequencePlayerActiveChanged> ActiveChanged = new EventUtil<SequencePlayerActiveChanged>();
        public EventUtil<SequencePlayerBlockingChanged> BlockingChanged = new EventUtil<SequencePlayerBlockingChanged>();

        ////////////////////////////////////////////
        // Constructor / Init
        ////////////////////////////////////////////

        public ActionSequencePlayer(GameContext context)
            : base(context)
        {
            // Queues are created lazily by EnsureQueue, so any int can serve as a channel id
            // without registration.
            sequenceQueues = new Dictionary<int, Queue<ActionSequence>>();
        }

        public override void Destroy()
        {
            base.Destroy();

            ActiveChanged.Clear();
            BlockingChanged.Clear();
            logger = null;
        }

        public void SetLogger(ISequencePlayerLogger logger)
        {
            this.logger = logger;
        }

        ////////////////////////////////////////////
        // reset 
        ////////////////////////////////////////////

        public void Reset()
        {
            // Drops every queue without aborting or stopping the queued sequences, so no stop
            // logging or logger notification happens; SetActive(false) then also clears blocking.
            sequenceQueues.Clear();
            SetActive(false);
        }

        private void EnsureQueue(int channel)
        {
            // Creates an empty queue on first use of a channel, which is why callers can index
            // sequenceQueues directly right after calling this.
            if (!sequenceQueues.ContainsKey(channel))
                sequenceQueues.Add(channel, new Queue<ActionSequence>());
        }

        ////////////////////////////////////////////
        // sequence handling
        ////////////////////////////////////////////

        protected virtual void StartSequence(ActionSequence seq, int channel)
        {
            // Logging and the logger notification happen before seq.Start, so they precede
            // anything the sequence does while starting.
            LogSequenceStart(seq, channel);
            if (logger != null) logger.SequenceStarted(seq, channel);
            seq.Start(Context, channel);
        }

        private void LogSequenceStart(ActionSequence seq, int channel)
        {
            // construct robust logging message
            string interaction = "";
            // Builds messages such as Started Sequence 'open' key used with door in
            // channel(Channel -1); a sequence with a null or empty id is logged as an
            // AutoVisualization.
            if (seq.HandItem != null)
            {
                interaction = seq.HandItem.AssetId + " used ";
            }
            if (seq.TargetItem != null)
            {
                interaction += "with " + seq.TargetItem.AssetId + " ";
            }

            string name = "";
            if (seq.Id == null || seq.Id == "")
            {
                name = "AutoVisualization of ";
            }
            else
            {
                name = "Sequence '" + seq.Id + "' ";
            }

            GameCoreLogger.Log("Started " + name + interaction + "in channel(Channel " + channel + ")");
        }

        protected virtual void StopSequence(ActionSequence seq, int channel)
        {
            // Only logs and notifies; it does not abort the sequence, so AbortSequence calls Abort
            // before this.
            GameCoreLogger.Log("Stopped Sequence '" + seq.Id + "' (Channel " + channel + ")");
            if (logger != null) logger.SequenceDone(seq, channel);
        }

        public void PlaySequence(ActionSequence seq, int channel, bool blocking = false)
        {
            GameCoreLogger.Log("PlaySequence('" + (seq != null ? seq.Id : null) + "', '" + channel + "', '" + blocking + "')");

            try
            {
                EnsureQueue(channel);
                // Playing replaces whatever the channel holds: only the head is aborted and
                // reported, and the rest of the queue is discarded without notification.
                if (sequenceQueues[channel].Count != 0)
                {
                    AbortSequence(channel);
                    sequenceQueues[channel].Clear();
                }

                // A null sequence therefore just empties the channel; on the main channel
                // AbortSequence has already cleared active if anything was queued.
                if (seq == null)
                {
                    return;
                }

                if (channel == MAIN_CHANNEL)
                {
                    // Set before the head starts, so ActiveChanged subscribers see the player
                    // active before the first sequence runs.
                    SetActive(true); 
                }

                List<ActionSequence> seqlist = new List<ActionSequence>();
                // Queue order is pre-sequences, seq, post-sequences, each taking seq's Caller; for
                // example pre A, seq S and post B queue as A, S, B, and A starts first.
                seq.GetPreSequences(ref seqlist);
                foreach (ActionSequence pre in seqlist)
                {
                    pre.Caller = seq.Caller;
                    sequenceQueues[channel].Enqueue(pre);
                }
                sequenceQueues[channel].Enqueue(seq);
                seqlist.Clear();
                seq.GetPostSequences(ref seqlist);
                foreach (ActionSequence post in seqlist)
                {
                    post.Caller = seq.Caller;
                    sequenceQueues[channel].Enqueue(post);
                }

                // Starts the queue head, which is the first pre-sequence when there is one, not
                // necessarily seq.
                StartSequence(sequenceQueues[channel].Peek(), channel);

                if (channel == MAIN_CHANNEL)
                {
                    // Blocking is judged from the head, so an interruptible pre-sequence in front
                    // of a non-interruptible seq leaves blocking off here; Update sets it once the
                    // non-interruptible one becomes the head.
                    if (!sequenceQueues[MAIN_CHANNEL].Peek().IsInteruptible || blocking)
                    {
                        SetBlocking(true);
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged together with any inner exception and not rethrown; queue
                // and flag changes made before the failure remain.
                GameCoreLogger.LogError("Error during PlaySequence of " + (seq != null ? seq.Id : null));
                GameCoreLogger.LogError(e.Message);
                GameCoreLogger.LogError(e.StackTrace);
                if (e.InnerException != null)
                {
                    GameCoreLogger.LogError("Inner Exception:");
                    GameCoreLogger.LogError(e.InnerException.Message);
                    GameCoreLogger.LogError(e.InnerException.StackTrace);
                }
            }
        }

        public IEnumerable<ActionSequence> PlayingSequences
        {
            get
            {
                // Yields each channel's head unless it reports Done, which is the case between its
                // finishing and the next Update dequeuing it.
                foreach (int channel in sequenceQueues.Keys)
                {
                    if (sequenceQueues[channel].Count != 0)
                    {
                        ActionSequence seq = sequenceQueues[channel].Peek();
                        if (!seq.Done)
                        {
                            yield return seq;
                        }                        
                    }
                }
            }
        }

        public GalsaNia.Game.Core.Assets.ActionSequence PlayingMainSequence
        {
            get
            {
                // Unlike PlayingSequences, this returns the main head even when it is already
                // Done.
                if (sequenceQueues.ContainsKey(MAIN_CHANNEL) && sequenceQueues[MAIN_CHANNEL].Count > 0 )
                    return sequenceQueues[MAIN_CHANNEL].Peek();

                return null;
            }
        }

        public void EnqueueSequence(ActionSequence actionSequence, int channel, bool blocking = false)
        {
            // actionSequence must not be null, because its Id is read before anything is checked.
            GameCoreLogger.Log("Enqueue '" + actionSequence.Id + "' (Channel " + channel + ")");
            
            EnsureQueue(channel);
            // An empty channel falls back to PlaySequence, so the sequence starts immediately and
            // the active and blocking rules there apply.
            if (sequenceQueues[channel].Count == 0)
            {
                PlaySequence(actionSequence, channel, blocking);
                return;
            }


            // Otherwise the expansion is appended behind the running head and waits; nothing
            // starts and the active flag is unchanged.
            List<ActionSequence> seqlist = new List<ActionSequence>();
            actionSequence.GetPreSequences(ref seqlist);
            foreach (ActionSequence pre in seqlist)
            {
                pre.Caller = actionSequence.Caller;
                sequenceQueues[channel].Enqueue(pre);
            }
            sequenceQueues[channel].Enqueue(actionSequence);
            seqlist.Clear();
            actionSequence.GetPostSequences(ref seqlist);
            foreach (ActionSequence post in seqlist)
            {
                post.Caller = actionSequence.Caller;
                sequenceQueues[channel].Enqueue(post);
            }

            // Only an explicit blocking request sets blocking here; a non-interruptible queued
            // sequence is caught by Update once it becomes the head.
            if (blocking && channel == MAIN_CHANNEL)
            {
                SetBlocking(true);
            }
        }

        public void AbortSequence(int channel)
        {
            EnsureQueue(channel);
            if (sequenceQueues[channel].Count != 0)
            {
                // Removes only the head, aborts it and reports it stopped; sequences queued behind
                // it stay in the queue, yet on the main channel active still goes false, which
                // clears blocking too.
                var seq = sequenceQueues[channel].Dequeue();
                
                GameCoreLogger.Log("Aborting '" + seq.Id + "' (Channel " + channel + ")");

                seq.Abort();
                StopSequence(seq, channel);
                if (channel == MAIN_CHANNEL)
                {
                    SetActive(false);
                }
            }
        }

        public void Update(int milliseconds)
        {
            try
            {
                // Keys are copied first so that channels added while sequences run do not break
                // the enumeration; a channel added during the pass is handled on the next Update.
                int[] keys = new int[sequenceQueues.Keys.Count];
                sequenceQueues.Keys.CopyTo(keys, 0);
                foreach (int channel in keys)
                {
                    if (sequenceQueues[channel].Count != 0)
                    {

                        // for robustness-sake we additionally ensure that regular sequences are blocking
                        if (channel == MAIN_CHANNEL 
                            && !sequenceQueues[channel].Peek().IsInteruptible 
                            && !IsBlocking
                            )
                        {
                            SetBlocking(true);
                        }

                        // A finished head is stopped and the next one started in the same call,
                        // but the new head gets its first Update only on the next call, so one
                        // pass advances each channel by at most one sequence.
                        if (sequenceQueues[channel].Peek().Done)
                        {
                            StopSequence(sequenceQueues[channel].Dequeue(), channel);
                            if (sequenceQueues[channel].Count != 0)
                            {
                                StartSequence(sequenceQueues[channel].Peek(), channel);
                            }
                            else if (channel == MAIN_CHANNEL)
                            {
                                // The main channel has run empty: active goes false, which also
                                // clears blocking.
                                SetActive(false);
                            }
                        }
                        else
                        {
                            sequenceQueues[channel].Peek().Update(milliseconds);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                GameCoreLogger.LogError("Error during Sequence Update");
                GameCoreLogger.LogError(e.Message);
                GameCoreLogger.LogError(e.StackTrace);
                if (e.InnerException != null)
                {
                    GameCoreLogger.LogError("Inner Exception:");
                    GameCoreLogger.LogError(e.InnerException.Message);
                    GameCoreLogger.LogError(e.InnerException.StackTrace);
                }
            }
        }

        public void SendSequenceEvent(string eventName)
        {
            // Only each channel's current head receives the event; sequences still waiting in a
            // queue do not.
            int[] keys = new int[sequenceQueues.Keys.Count];
            sequenceQueues.Keys.CopyTo(keys, 0);
            foreach (int channel in keys)
            {
                if (sequenceQueues[channel].Count != 0)
                {
                    sequenceQueues[channel].Peek().SendSequenceEvent(eventName);
                }
            }
        }

        ////////////////////////////////////////////
        // active & blocking handling
        ////////////////////////////////////////////

        /// <summary>
        /// Return true if the ActionSequencePlayer is active. It is active when it 
        /// has an ActionSequence queued for the main channel.
        /// </summary>
        public bool IsActive
        {
            get { return active; }
        }

        /// <summary>
        /// Returns true if the ActionSequencePlayer is in blocking mode. It is in 
        /// blocking mode when the currently playing ActionSequence in the main channel
        /// is not interuptible or started via PlaySequence(..., ..., true).
        /// </summary>
        public bool IsBlocking
        {
            get { return blocking; }
        }


        private void RaiseActiveChanged(bool active)
        {
            ActiveChanged.Invoke(this, new SequencePlayerActiveChangedEventArgs(this, active));
        }

        private void RaiseBlockingChanged(bool blocking)
        {
            BlockingChanged.Invoke(this, new SequencePlayerBlockingChangedEventArgs(this, blocking));
        }

        /// <summary>
        /// Going inactive also drops blocking, so ActiveChanged is raised before BlockingChanged.
        /// </summary>
        private void SetActive(bool active)
        {
            if (this.active != active)
            {
                this.active = active;
                RaiseActiveChanged(active);
                 if (!active)
                 {
                     SetBlocking(false);
                 }
            }
        }

        private void SetBlocking(bool blocking)
        {
            // The event fires only on a change, so the repeated SetBlocking(true) checks in Update
            // stay silent once blocking is set.
            if (this.blocking != blocking)
            {
                this.blocking = blocking;
                RaiseBlockingChanged(blocking); 
            }
        }


        
        ////////////////////////////////////////////
        // sequence control
        ////////////////////////////////////////////

        /// <summary>
        /// Skips the currently playing ActionSequence of the main channel.
        /// </summary>
        public void Skip()
        {
            EnsureQueue(MAIN_CHANNEL);
            if (sequenceQueues[MAIN_CHANNEL].Count != 0)
            {
                // Skip and SkipAll only forward to the main channel's head; the head is dequeued
                // later by Update once it reports Done.
                sequenceQueues[MAIN_CHANNEL].Peek().Skip();
            }
        }

        /// <summary>
        /// Skips all ActionSequences contained in the queue of the main channel
        /// </summary>
        public void SkipAll()
        {
            EnsureQueue(MAIN_CHANNEL);
            if (sequenceQueues[MAIN_CHANNEL].Count != 0)
            {
                sequenceQueues[MAIN_CHANNEL].Peek().SkipAll();
            }
        }


        ////////////////////////////////////////////
        // merged seqences handling
        ////////////////////////////////////////////

        public void VisualizeExamineInteraction(ItemAsset mouseOverItem)
        {
            // Interaction flags are bit masks: the 0x10000 bit on the item disables interaction,
            // and a non-zero player mask must share at least one bit with the item's mask, while a
            // player mask of 0 allows everything.
            Character playerChar = Context.Avatar.Character;
            int playerFlags = playerChar.CurrentState.InteractionFlags;
            int itemFlags = mouseOverItem.CurrentState.InteractionFlags;

            if ((itemFlags & 0x10000) != 0)
                return;  // Item is set to NO_INTERACTION

            // For example, player flags 2 and item flags 5 share no bit, so the character's
            // not-allowed sequence is queued instead, if it has one, with no hand or target.
            if (playerFlags != 0 && (itemFlags & playerFlags ) == 0)
            {
                var seq = playerChar.GetNotAllowedInteractionSequence();
                if (seq != null)
                {
                    seq.Caller = playerChar.Logic;
                    seq.HandItem = null;
                    seq.TargetItem = null;
                    seq.InteractionEvent = "none";
                    EnqueueSequence(seq, MAIN_CHANNEL, false);
                }
                return;
            }


            ActionSequence actionSequence;
            
            actionSequence = mouseOverItem.GetCurrentActionSequence(InteractionMode.EXAMINE);
            
            if (actionSequence == null)
            {
                // When the item has no examine sequence, a fallback holding a single
                // AutoInteractionAction is used.
                actionSequence = new ActionSequence();

                actionSequence.Add(new AutoInteractionAction());
            }
            

            actionSequence.InteractionEvent = "examine";
            // The interaction context is written onto the sequence object before queuing and
            // replaces any earlier values.
            actionSequence.TargetItem = new AssetRef();
            actionSequence.TargetItem.ReferencedAsset = mouseOverItem;
            actionSequence.Caller = mouseOverItem.Logic;
            actionSequence.HandItem = null;

            EnqueueSequence(actionSequence, MAIN_CHANNEL, false);
        }

        public void VisualizeInteraction(ItemAsset mouseOverItem, ItemAsset hand)
        {
            Character playerChar = Context.Avatar.Character;
            int playerFlags = playerChar.CurrentState.InteractionFlags;
            int itemFlags = mouseOverItem.CurrentState.InteractionFlags;

            if ((itemFlags & 0x10000) != 0)
                return;  // Item is set to NO_INTERACTION

            if (playerFlags != 0 && (itemFlags & playerFlags) == 0)
            {
                var seq = playerChar.GetNotAllowedInteractionSequence();
                if (seq != null)
                {
                    seq.Caller = playerChar.Logic;
                    seq.HandItem = null;
                    seq.TargetItem = null;
                    seq.InteractionEvent = "none";
                    EnqueueSequence(seq, MAIN_CHANNEL, false);
                }
                return;
            }

            InteractionMode useMode = mouseOverItem.InteractionMode;
            ActionSequence actionSequence = null;

            // With a hand item, the hovered item must accept it through CanInteractWith or nothing
            // is queued; when it does, the mode becomes USED_BY.
            if (hand != null)
            {
                if (mouseOverItem.Logic.CanInteractWith(hand))
                {
                    useMode = InteractionMode.USED_BY;
                    actionSequence = mouseOverItem.GetCurrentUsedByActionSequence(hand);
                }
                else
                {
                    return;
                }
            }
            else
            {
                actionSequence = mouseOverItem.GetCurrentActionSequence(useMode);
            }

            // like in ActionFunctions.VisualizeInteraction 
            if (actionSequence == null)
            {
                // The fallback walks to the target, or leaves for LEAVE mode, unless the item is
                // in the inventory, and then runs the auto interaction.
                actionSequence = CreateEmptyInteractionSequence(mouseOverItem, useMode);
            }

            // die Informationen stecken jetzt in der Sequence selber einpacken
            actionSequence.TargetItem = new AssetRef();
            actionSequence.TargetItem.ReferencedAsset = mouseOverItem;
            // HandItem always gets a reference, which wraps null when there is no hand, unlike the
            // examine path, which sets HandItem itself to null.
            actionSequence.HandItem = new AssetRef();
            actionSequence.HandItem.ReferencedAsset = hand;
            actionSequence.Caller = mouseOverItem.Logic;

            // HAck for #ID 226060
            if (String.IsNullOrEmpty(actionSequence.InteractionEvent)
                || actionSequence.InteractionEvent == "none" 
                || actionSequence.InteractionEvent != InteractionModeFatory.ToString(useMode))
            {
                // After this step InteractionEvent always equals the string for useMode, whatever
                // the sequence carried before.
                actionSequence.InteractionEvent = InteractionModeFatory.ToString(useMode);
            }


            EnqueueSequence(actionSequence, MAIN_CHANNEL, false);
        }

        //like from ActionFunctions.VisualizeInteraction
        private ActionSequence CreateEmptyInteractionSequence(ItemAsset mouseOverItem, InteractionMode im)
        {
            ActionSequence seq = new ActionSequence();

            // Items already in the inventory get no movement or leave action, only the auto
            // interaction.
            if (!Context.Inventory.Contains(mouseOverItem))
            {
                if (im == InteractionMode.LEAVE)
                {
                    seq.Add(new LeaveAction());
                }
                else
                {
                    seq.Add(new MoveToInteractionTargetAction());
                }
            }

            seq.Add(new AutoInteractionAction());

            PoolManager.Instance.GetPool<ActionSequencePool>(
                ).CreateTriggerStructure(seq);

            return seq;
        }


        /// <summary>
        /// Stops all queued ActionSequences
        /// </summary>
        public void Stop()
        {
            // Each channel's head is aborted and reported before all queues are dropped; the abort
            // on the main channel also clears active and blocking.
            foreach (int channel in sequenceQueues.Keys)
            {
                AbortSequence(channel);
            }
            sequenceQueues.Clear();
        }
    }
}
