/*
 * An asset with its own AssetLogic plus references to a default title, default sequence, owner and
 * player character, each held as an AssetRef bound to the matching pool, along with an order
 * number and group names. Its runtime values (active flag, current sequence and title ids) live in
 * a TopicState taken from a game state; the topic refreshes it when PoolManager raises
 * GameStateChanged and when Start runs, subscribing in the constructor and unsubscribing on
 * removal from the pool. Start and Stop hold the game context and start or stop the logic, and the
 * XML methods cover references, flags, groups and the logic node.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using System.Xml;

using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Game;

using GalsaNia.Game.Core.Assets.Sequence.Actions;

namespace GalsaNia.Game.Core.Assets
{
    public class  Topic: Asset
    {
        /// <summary>
        /// Group given to a topic that loads without groups; a topic whose only group is this one
        /// writes no groups element.
        /// </summary>
        public const String DEFAULT_GROUP_NAME = "default";

        private bool exitTopic;
        public bool ExitTopic { get { return exitTopic; } set { exitTopic = value; } }

        /// <summary>
        /// Null until first read through CurrentState, Start or a game-state change, and cleared
        /// again on removal from the pool.
        /// </summary>
        protected TopicState state;

        public bool IsActive()
        {
            return Active;
        }

        public bool Active {
            get { return state.Active; }
            set
            {
                // Effects happen in this order: the state flag, then the logic's "Active"
                // property, then an event to the owner's logic carrying this topic's id. The event
                // is skipped when the owner reference resolves to nothing or to an asset without
                // logic, and it is sent even when the value did not change.
                state.Active = value;
                Logic.SetProperty("Active", value);

                if (owner != null && owner.ReferencedAsset != null &&  owner.ReferencedAsset.GetLogic() != null)
                {
                    if (value)
                    {
                        owner.ReferencedAsset.GetLogic().Send("character.TopicActivated",this.Id);
                    }
                    else
                    {
                        owner.ReferencedAsset.GetLogic().Send("character.TopicDeactivated", this.Id);
                    }
                }
               
            }
        }

        public override AssetLogic GetLogic()
        {
            return assetLogic;
        }

        private AssetLogic assetLogic;

        public AssetLogic Logic
        {
            get
            {
                return assetLogic;
            }
        }

        public AssetRef DefaultTitle { get { return defaultTitle; } set { defaultTitle = value; } }

        private AssetRef defaultTitle;

        private int order;


        public int Order { get { return order; } set { order = value; } }

        #region Grouping


        private List<string> groups;

        public List<String> Groups
        {
            get { return groups; }
        }

        #endregion

        public ActionSequence GetCurrentSequence()
        {
            // Resolves the sequence id stored in the state, not the default sequence, through the
            // sequence pool.
            return PoolManager.Instance.GetPool <ActionSequencePool>().GetTypedAssetById(state.SequenceRef);
        }

        public TextAsset GetCurrentTitle()
        {
            return PoolManager.Instance.GetPool<TextPool>().GetTypedAssetById(state.TitleRef);
        }

        public void SetCurrentSequence(String sequenceid)
        {
            // Only the state changes; the default references stay as loaded.
            state.SequenceRef = sequenceid;
        }

        public void SetCurrentTitle(String titleid)
        {
            state.TitleRef = titleid;
        }

        public AssetRef DefaultSequence { get { return defaultSequence; } set { defaultSequence = value; } }

        private AssetRef defaultSequence;

        public AssetRef Owner { get { return owner; } set { owner = value; } }

        public AssetRef PlayerCharacter { get { return playerChar; } set { playerChar = value; } }

        private AssetRef owner;
        private AssetRef playerChar;
        
        /// <summary>
        /// Holds the state of this Topic
        /// Because a topic may not be running,  a copy is returned here if accessing an inactive one.
        /// Careful (altough not harming) when setting here.
        /// </summary>
        public TopicState CurrentState
        {
            get
            {
                // Fetches the state lazily from PoolManager's current game state on first access.
                if(state == null){
                    state = PoolManager.Instance.CurrentGameState.GetTopicState(this.Id);
                }
                return state;
            }
            set
            {
                state = value;
            }
        }

        
        public Topic()
        {
            // The constructor needs PoolManager.Instance and its text, sequence and character
            // pools; the subscription made here is removed in RemovingFromPool.
            PoolManager.Instance.GameStateChanged += new EventHandler(Item_GameStateChanged);
            this.defaultTitle = new AssetRef(PoolManager.Instance.GetPool<TextPool>());
            this.defaultSequence = new AssetRef(PoolManager.Instance.GetPool<ActionSequencePool>());
            this.groups = new List<string>();
            this.owner = new AssetRef( PoolManager.Instance.GetPool<CharacterPool>());
            this.playerChar = new AssetRef(PoolManager.Instance.GetPool<CharacterPool>());
            assetLogic = new AssetLogic();
            assetLogic.ScriptChanged +=new EventHandler(assetLogic_ScriptChanged);
        }

        void assetLogic_ScriptChanged(object sender, EventArgs e)
        {
            // Pool is used unchecked, so script changes are expected only while the topic is in a
            // pool.
            Pool.FireAssetLogicChanged(this);
        }

        public override void RemovingFromPool()
        {
            // Logic and state are dropped before the base clears Pool; afterwards Logic is null,
            // which Start and Stop check before use.
            Logic.ControlledAsset = null;
            assetLogic = null;
            this.state = null;
            base.RemovingFromPool();

            // A new delegate for the same target and method compares equal, so this removes the
            // constructor's subscription.
            PoolManager.Instance.GameStateChanged -= new EventHandler(Item_GameStateChanged);
        }

        void Item_GameStateChanged(object sender, EventArgs e)
        {
            CurrentState = PoolManager.Instance.CurrentGameState.GetTopicState(this.Id);
        }


        public void Start(GameContext gameContext)
        {
            try
            {
                currentContext = gameContext;
                // The state comes from the context's game state here, rather than from
                // PoolManager's current one.
                CurrentState = currentContext.GameState.GetTopicState(Id);

                if (Logic != null)
                {
                    Logic.Start(gameContext);
                }
            }
            catch (Exception ex)
            {
                // Failures are traced and then rethrown to the caller.
                Trace.Write("error starting asset: " + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Set by Start and cleared by Stop; CurrentPlayerCharacterFits reads it, so that check
        /// holds only in between.
        /// </summary>
        private GameContext currentContext;

        public void Stop()
        {
            currentContext = null;

            if (Logic != null)
            {
                Logic.Stop();
            }
        }



        #region Logic Events and Methods
        internal void Choosen()
        {
            // Sends the "choosen" event to the logic with no data.
            Logic.Send("choosen", null);
        }
        #endregion

        internal void FromXml(XmlNode topicNode, AbstractAssetLoader loader, bool importAsGlobal)
        {
            XmlNode logicNode = topicNode.SelectSingleNode("logic");
            // The logic is linked to this topic before it reads its XML.
            this.assetLogic.ControlledAsset = this;
            this.assetLogic.FromXml(logicNode as XmlElement, loader, importAsGlobal);

            // Each attribute is optional, and a missing one keeps the current value.
            if (topicNode.Attributes["titleref"] != null)
                this.defaultTitle.AssetId = topicNode.Attributes["titleref"].Value;

            if (topicNode.Attributes["ownerref"] != null)
                this.owner.AssetId = topicNode.Attributes["ownerref"].Value;

            if (topicNode.Attributes["playercharref"] != null)
                this.playerChar.AssetId = topicNode.Attributes["playercharref"].Value;

            if (topicNode.Attributes["sequenceref"] != null)
                this.defaultSequence.AssetId = topicNode.Attributes["sequenceref"].Value;

            if (topicNode.Attributes["exittopic"] != null)
                this.exitTopic = Boolean.Parse(topicNode.Attributes["exittopic"].Value);

            // A non-integer order text makes Int32.Parse throw FormatException.
            if (topicNode.Attributes["order"] != null)
                this.order = Int32.Parse(topicNode.Attributes["order"].Value);

            // The text of every groups/group element is appended to the existing list; when none
            // is found the list becomes just "default".
            XmlNodeList groupNodes = topicNode.SelectNodes("groups/group/text()");

            foreach (XmlNode groupNode in groupNodes)
            {
                groups.Add(groupNode.Value);
            }

            if (groups.Count == 0)
            {
                groups.Add(DEFAULT_GROUP_NAME);
            }


        }

        internal void ToXml(XmlElement topic)
        {
            XmlDocument doc = topic.OwnerDocument;

            XmlElement logicNode = doc.CreateElement("logic");

            // The four references and the exit flag are always written; order is written only when
            // non-zero.
            topic.SetAttribute("titleref", this.defaultTitle.AssetId);
            topic.SetAttribute("ownerref", this.owner.AssetId);
            topic.SetAttribute("playercharref", this.playerChar.AssetId);
            topic.SetAttribute("sequenceref", this.defaultSequence.AssetId);
            topic.SetAttribute("exittopic", this.exitTopic.ToString());

            if (this.order != 0)
            {
                topic.SetAttribute("order", this.order.ToString());
            }

            // The groups element is omitted only for exactly one group named "default":
            // {"default"} writes nothing, while {"default", "x"} writes both.
            if (!(groups.Count == 1 && groups[0] == DEFAULT_GROUP_NAME))
            {
                XmlElement groupEle = doc.CreateElement("groups");

                foreach (string group in groups)
                {
                    XmlElement groupnode = doc.CreateElement("group");
                    XmlText groupText = doc.CreateTextNode(group);
                    groupnode.AppendChild(groupText);

                    groupEle.AppendChild(groupnode);

                }

                topic.AppendChild(groupEle);
            }

            // The logic element is appended after any groups element.
            this.assetLogic.ToXml(logicNode);
            topic.AppendChild(logicNode);
        }

        public override void OnSave(AbstractAssetLoader loader)
        {
            Logic.OnSave(loader);
        }

        public override void OnSaveBackup(AbstractAssetLoader loader)
        {
            Logic.OnSaveBackup(loader);
        }

        public virtual void Reset()
        {
            // Current sequence and title go back to the defaults only if a state has been loaded;
            // the logic is reset either way.
            if (state != null)
            {
                SetCurrentSequence(DefaultSequence.AssetId);
                SetCurrentTitle(DefaultTitle.AssetId);
            }
            Logic.Reset();
        }

        public override void OnDeleteAssetFiles(AbstractAssetLoader loader)
        {
            Logic.OnDeleteAssetFiles(loader);
        }

        public override bool UsesAsset(Asset a)
        {
            // References are compared by identity with their resolved assets: title, default
            // sequence and player character are checked here, then the logic.
            if (defaultTitle.ReferencedAsset == a)
            {
                return true;
            }

            if (defaultSequence.ReferencedAsset == a)
            {
                return true;
            }

            if ( playerChar.ReferencedAsset == a )
            {
                return true;
            }

            return base.UsesAsset(a) || Logic.UsesAsset(a);
        }

        public override void ReplaceId(string oldId, string newId)
        {
            // Matching title, default sequence and player character ids are rewritten, then the
            // logic is asked to do the same.
            if (defaultTitle.AssetId == oldId)
            {
                defaultTitle.AssetId = newId;
            }

            if (defaultSequence.AssetId == oldId)
            {
                defaultSequence.AssetId = newId;
            }

            if (playerChar.AssetId == oldId)
            {
                playerChar.AssetId = newId;
            }

            base.ReplaceId(oldId, newId);
        }

        internal bool CurrentPlayerCharacterFits()
        {
            // True when no player character is referenced, or when the current avatar's character
            // is that asset.
            Asset notnull = this.PlayerCharacter.ReferencedAsset;

            return ( notnull == null || currentContext.Avatar.Character == notnull);

        }
    }
}
