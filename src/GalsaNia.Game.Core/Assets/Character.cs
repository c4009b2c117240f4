/*
 * a character asset whose runtime state comes from the current game state by its id. It owns a
 * list of topic references and keeps its interaction sequences as ids under keys in that state.
 * The topic queries all filter the referenced topics by group, activity, exit flag and fit with
 * the current player character. Start stores the game context and state, then starts the logic and
 * each resolvable topic; Stop stops them in the same order. Saving, backups and file deletion are
 * handed to the logic.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Util;
using GalsaNia.Game.Core.Game;
using Pixelpracht.Drawing;
using Pixelpracht.Geometry2D;

namespace GalsaNia.Game.Core.Assets
{
    ///<summary>
    /// a character is an asset that has a visualisation and logic
    ///</summary>
    public class Character : ItemAsset
    {
        private Color color;
        private List<AssetRef> topics;

        public Color SpeechColor
        {
            get { return color; }
            set { color = value; }
        }

        #region properties

        /// <summary>
        /// the getter fetches the state from the pool manager's current game state only while the
        /// state field is null, so a cached state stays until Item_GameStateChanged or Start
        /// assigns a new one; the setter goes through the base class.
        /// </summary>
        public override ItemState CurrentState
        {
            get
            {
                if (state == null)
                    state = PoolManager.Instance.CurrentGameState.GetCharacterState(Id);
                return state;
            }
            set
            {
                base.CurrentState = value;
            }
        }

        #endregion properties

        public Character()
        {
            topics = new List<AssetRef>();
        }

        /// <summary>
        /// reassigns the state whenever the game state changes, so the cached state does not keep
        /// pointing into the previous game state.
        /// </summary>
        public override void Item_GameStateChanged(object sender, EventArgs e)
        {
            CurrentState = PoolManager.Instance.CurrentGameState.GetCharacterState(Id);
        }

        /// <summary>
        /// returns a list of all active topics that fit the current player
        /// character and that have the specified group.
        /// non-exit topics are listed first.
        /// </summary>
        /// <param name="group">the topic group</param>
        /// <returns>list of applicable topics</returns>
        public List<Topic> GetActiveTopics(string group)
        {
            // two passes keep non-exit topics before exit topics; for example with matching
            // references A (exit), B and C (exit), the result is B, A, C.
            List<Topic> t = new List<Topic>();
            foreach (AssetRef r in topics)
            {
                // references whose asset is not a Topic or cannot be resolved give null and are
                // skipped.
                Topic top = r.ReferencedAsset as Topic;
                if ((top != null) && (top.Groups.Contains(group)))
                    if (top.IsActive() && (!top.ExitTopic))
                    {
                        if (top.CurrentPlayerCharacterFits())
                            t.Add(top);
                    }
            }
            foreach (AssetRef r in topics)
            {
                Topic top = r.ReferencedAsset as Topic;
                if ((top != null) && (top.Groups.Contains(group)))
                    if (top.IsActive() && (top.ExitTopic))
                    {
                        if (top.CurrentPlayerCharacterFits())
                            t.Add(top);
                    }
            }
            return t;
        }

        /// <summary>
        /// returns whether this character has non-exit topics which can be played in the
        /// current context.
        /// </summary>
        /// <param name="group">the topic group of the topic</param>
        /// <returns>true if there is at least one applicable topic</returns>
        public bool HasTopics(string group)
        {
            // stops at the first matching non-exit topic; a group with only exit topics gives
            // false.
            foreach (AssetRef r in topics)
            {
                Topic top = r.ReferencedAsset as Topic;
                if ((top != null) && (top.Groups.Contains(group)))
                    if (top.IsActive() && (!top.ExitTopic))
                    {
                        if (top.CurrentPlayerCharacterFits())
                            return true;
                    }
            }
            return false;
        }

        /// <summary>
        /// returns the number of non-exit topics for a specified group
        /// </summary>
        /// <param name="group">the group</param>
        /// <returns>the number of topics</returns>
        public int GetTopicCount(string group)
        {
            // counts the same topics that the first pass of GetActiveTopics returns.
            int i = 0;
            foreach (AssetRef r in topics)
            {
                Topic top = r.ReferencedAsset as Topic;
                if ((top != null) && (top.Groups.Contains(group)))
                    if (top.IsActive() && (!top.ExitTopic))
                    {
                        if (top.CurrentPlayerCharacterFits())
                            i++;
                    }
            }
            return i;
        }

        /// <summary>
        /// adds a topic reference
        /// </summary>
        /// <param name="assetid">the id of the topic to add</param>
        public void AddTopic(string assetid)
        {
            // the reference is resolved against the topic pool, and a resolvable topic gets this
            // character as owner even when its id is already listed; in that case the new
            // reference is dropped, so the list never holds an id twice.
            AssetRef tRef = new AssetRef(PoolManager.Instance.GetPool<TopicPool>());
            tRef.AssetId = assetid;
            if (tRef.ReferencedAsset != null)
            {
                (tRef.ReferencedAsset as Topic).Owner.ReferencedAsset = this;
            }
            foreach (AssetRef r in topics)
            {
                if (r.AssetId == assetid)
                    return;
            }
            // ids that do not resolve are still added; the topic queries then skip them.
            topics.Add(tRef);
        }

        /// <summary>
        /// removes a topic reference
        /// </summary>
        /// <param name="topic">the topic to remove</param>
        public void RemoveTopic(Topic topic)
        {
            // the owner is cleared before the search, so it is cleared even when the topic is not
            // in the list.
            if (topic != null)
            {
                topic.Owner.ReferencedAsset = null;
            }
            // removes at most one entry, the first reference in list order that is either the
            // topic or unresolved; breaking right after Remove keeps the foreach from going on
            // over a changed list.
            foreach (AssetRef r in topics)
            {
                if (r.ReferencedAsset == topic)
                {
                    topics.Remove(r);
                    break;
                }
                else if (r.ReferencedAsset == null)
                {
                    topics.Remove(r);
                    break;
                }
            }
        }

        /// <summary>
        /// removes all topic references
        /// </summary>
        public void ClearTopics()
        {
            topics.Clear();
        }

        /// <summary>
        /// returns a new array, so callers can iterate it while topics are added or removed.
        /// </summary>
        public AssetRef[] GetAllTopics()
        {
            return topics.ToArray();
        }


        public void SetNoTopicSequence(AssetRef seqRef)
        {
            SetNoTopicSequence(seqRef, null);
        }

        public void SetNoTopicSequence(ActionSequence seq)
        {
            SetNoTopicSequence(seq, null);
        }

        /// <summary>
        /// a null reference stores the id "none" in place of a sequence id.
        /// </summary>
        public void SetNoTopicSequence(AssetRef seqRef, Character c)
        {
            if (seqRef == null)
                SetNoTopicSequence(c, "none");
            else
                SetNoTopicSequence(c, seqRef.AssetId);
        }

        public void SetNoTopicSequence(ActionSequence seq, Character c)
        {
            if (seq == null)
                SetNoTopicSequence(c, "none");
            else
                SetNoTopicSequence(c, seq.Id);
        }

        /// <summary>
        /// the key is "notopic" for every player character, or "notopic_" plus the given
        /// character's id for one of them; GetNoTopicSequence tries the specific key first. This
        /// uses the state field directly, so the state must already be loaded through CurrentState
        /// or Start.
        /// </summary>
        private void SetNoTopicSequence(Character c, string sequenceId)
        {
            string key = "notopic";
            if (c != null)
                key = key + "_" + c.Id;
            state.SetInteractionSequence(key, sequenceId, null);
        }


        public void SetNotAllowedInteractionSequence(ActionSequence seq)
        {
            string sequenceId = "none";
            if (seq != null)
                sequenceId = seq.Id;
            state.SetInteractionSequence("forbiddeninteract", sequenceId, null);
        }


        /// <summary>
        /// in talk mode, when the default dialog group has no playable non-exit topic and a
        /// no-topic sequence exists, that sequence is returned with its interaction event set to
        /// "notalk"; otherwise the base class decides.
        /// </summary>
        public override ActionSequence GetCurrentActionSequence(string mode)
        {
            if (mode == "talk")
            {
                ActionSequence noTopicSeq = GetNoTopicSequence();
                if (!HasTopics(((CurrentState as CharacterState).DefaultDialogGroup)) && (noTopicSeq != null))
                {
                    noTopicSeq.InteractionEvent = "notalk";
                    return noTopicSeq;
                }
            }
            return base.GetCurrentActionSequence(mode);
        }

        public ActionSequence GetNoTopicSequence()
        {
            // tries the key for the current avatar's character, then falls back to the general
            // "notopic" key; it needs currentContext, which Start sets.
            string id = state.GetInteractionSequenceId("notopic_" + this.currentContext.Avatar.Character.Id);
            ActionSequence seq = PoolManager.Instance.GetPool<ActionSequencePool>().GetTypedAssetById(id);
            if (seq != null)
                return seq;

            id = state.GetInteractionSequenceId("notopic");
            return PoolManager.Instance.GetPool<ActionSequencePool>().GetTypedAssetById(id);
        }

        public ActionSequence GetNotAllowedInteractionSequence()
        {
            string id = state.GetInteractionSequenceId("forbiddeninteract");
            ActionSequence seq = PoolManager.Instance.GetPool<ActionSequencePool>().GetTypedAssetById(id);
            return seq;
        }
        #region inherited methods

        /// <summary>
        /// detaches the logic from this character before the base removal runs.
        /// </summary>
        public override void RemovingFromPool()
        {
            this.Logic.ControlledAsset = null;
            base.RemovingFromPool();
        }

        public override void OnSave(AbstractAssetLoader loader)
        {
            this.Logic.OnSave(loader);
        }
        public override void OnSaveBackup(AbstractAssetLoader loader)
        {
            this.Logic.OnSaveBackup(loader);
        }
        public override void OnDeleteAssetFiles(AbstractAssetLoader loader)
        {
            this.Logic.OnDeleteAssetFiles(loader);
        }
        /// <summary>
        /// a Topic counts as used when one of the references resolves to it; any asset is also
        /// checked by the base class and by the logic.
        /// </summary>
        public override bool UsesAsset(Asset a)
        {
            if (a is Topic)
            {
                foreach (AssetRef r in topics)
                {
                    if (r.ReferencedAsset == a)
                        return true;
                }
            }
            return base.UsesAsset(a) || this.Logic.UsesAsset(a);
        }

        /// <summary>
        /// starts a character - this includes:
        /// logic
        /// topics
        /// </summary>
        /// <param name="gameContext"></param>
        public override void Start(GameContext gameContext)
        {
            // the context and state are stored before anything starts, so state-based members such
            // as GetNoTopicSequence work once the character runs.
            currentContext = gameContext;
            CurrentState = gameContext.GameState.GetCharacterState(Id);

            if (this.Logic != null)
                Logic.Start(gameContext);

            foreach (AssetRef r in topics)
            {
                Topic t = r.ReferencedAsset as Topic;
                if (t != null)
                    t.Start(gameContext);
            }
        }

        public override void Stop()
        {
            if (this.Logic != null)
                Logic.Stop();

            foreach (AssetRef r in topics)
            {
                Topic t = r.ReferencedAsset as Topic;
                if (t != null)
                    t.Stop();
            }
        }

        public override void Reset()
        {
            base.Reset();
        }

        /// <summary>
        /// a null text stores "none" as the name id; GetCurrentName looks that id up in the text
        /// pool.
        /// </summary>
        public void SetCurrentName(TextAsset text)
        {
            if (text == null)
                CurrentState.Name = "none";
            else
                CurrentState.Name = text.Id;
        }

        public TextAsset GetCurrentName()
        {
            return PoolManager.Instance.GetPool<TextPool>().GetTypedAssetById(CurrentState.Name);

        }

        /// <summary>
        /// renames matching topic references before the base class handles its own references.
        /// </summary>
        public override void ReplaceId(string oldId, string newId)
        {
            foreach(AssetRef reference in topics)
            {
                if (reference.AssetId == oldId)
                    reference.AssetId = newId;
            }
            base.ReplaceId(oldId, newId);
        }
        #endregion inherited methods
    }
}
