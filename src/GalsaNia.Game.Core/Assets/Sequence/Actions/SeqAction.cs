/*
 * Defines the life cycle shared by every action in an action sequence. Activate stores the game
 * context, raises ActionActivated and runs _Start, which calls the subclass's Start; Deactivate
 * runs _Complete, which calls Complete, and then raises ActionDeactivated. The underscore-prefixed
 * methods let intermediate bases such as InstantAction add steps around the subclass hooks, and
 * Reset rearms an action so it can activate again. Sync group and preload flag are the only state
 * the base XML methods persist.
 */
using System;

using System.Xml;

using GalsaNia.Game.Core.Assets.Pools;

using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Assets.Sequence;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.Game.Core.Assets.Sequence.Actions
{
    public abstract class SeqAction
    {
        public delegate void ActionEventHandler(SeqAction action);


        public EventUtil<ActionEventHandler> ActionActivated = new EventUtil<ActionEventHandler>();

        public EventUtil<ActionEventHandler> ActionDeactivated = new EventUtil<ActionEventHandler>();

        private bool done;

        /// <summary>
        /// Guards Activate so an action starts at most once until Reset clears it.
        /// </summary>
        private bool activated;

        private ActionSequence seq;

        private String id;

        /// <summary>
        /// Set on each Activate call and cleared by Destroy; null before the first activation.
        /// </summary>
        protected GameContext context;

        private string syncGroup;

        private bool preload;

        public String Id
        {
            get { return id; }
            set { id = value; }
        }
     
        public ISeqActionMeta Meta { get; set; }

        public abstract String Type { get; }

        public ActionSequence OwnerSequence
        {
            get
            {
                return seq;
            }
            set
            {
                seq = value;
            }
        }

        public virtual bool IsInteruptable
        {
            get
            {
                return false;
            }
        }

        public bool Done
        {
            get
            {
                return done;
            }
            protected set
            {
                done = value;
            }
        }

        public virtual bool Preload
        {
            get { return preload; }
            set { preload = value; }
        }



        public string SyncGroup
        {
            get
            {
                return syncGroup;
            }
            set
            {
                syncGroup = value;
            }
        }


        public virtual void Reset()
        {
            activated = false;
            Done = false;
        }

        /// <summary>
        /// Returns true and starts the action only on the first call after construction or Reset; a
        /// second call returns false without restarting, yet still replaces the stored context.
        /// Done is cleared before ActionActivated fires.
        /// </summary>
        public virtual bool Activate(GameContext gameContext)
        {
            context = gameContext;
            if (!activated)
            {
                activated = true;
                Done = false;
                RaiseActionActivated();

                _Start();
                return true;
            }
            else
            {
                return false;
            }
        }

        internal void Destroy()
        {
            context = null;
        }

        protected virtual void _Start()
        {
            Start();

        }

        protected virtual void Start()
        {

        }

        public virtual void Update(int milliseconds)
        {
        }

        public virtual void EventSent(String evt)
        {

        }

        /// <summary>
        /// Not guarded by the activated flag: each call runs the completion hooks and raises
        /// ActionDeactivated again.
        /// </summary>
        public void Deactivate()
        {
            _Complete();
            RaiseActionDeactivated();
        }

        protected virtual void _Complete()
        {
            Complete();
        }

        protected virtual void Complete()
        {
        }


        public virtual void FromXml(XmlNode node)
        {
            // Absent attributes leave the current values unchanged; preload must be text that
            // Boolean.Parse accepts, such as "true", or a FormatException is thrown.
            if ( node.Attributes["group"] != null)
            {
                this.syncGroup = node.Attributes["group"].Value;
            }

            if (node.Attributes["preload"] != null)
            {
                this.preload = Boolean.Parse(node.Attributes["preload"].Value);
            }

        }

        public virtual void ToXml(XmlElement node)
        {

            // Only non-default values are written, and preload is stored as "True", which FromXml
            // reads back.
            if (!String.IsNullOrEmpty(syncGroup))
            {
                node.SetAttribute("group", syncGroup);
            }
            if (preload)
            {
                node.SetAttribute("preload", preload.ToString());
            }
        }

        public virtual void Skip()
        {
        }

        public virtual void Abort()
        {
            Skip();
        }

        public virtual bool UsesAsset(Asset a)
        {
            return false;
        }

        public virtual String GetInfotext()
        {
            return null;
        }

        public virtual void ReplaceId(string oldId, string newId)
        {
        }



        private void RaiseActionActivated()
        {
            ActionActivated.Invoke(new object[] { this });
        }

        private void RaiseActionDeactivated()
        {
            ActionDeactivated.Invoke(new object[] { this });
        }

        /// <summary>
        ///  Prepare Activation is called every time a sequence is started. 
        ///  It is used to avoid assets being loaded while gamplay is going on.
        /// </summary>
        public virtual void PrepareActivation() { }

        public virtual bool MayActivate() { return true; }

    }

    /// <summary>
    /// Base for actions that finish as soon as they start and report completion through an extra
    /// ActionDone event.
    /// </summary>
    public abstract class InstantAction : SeqAction
    {


        public EventUtil<ActionEventHandler> ActionDone = new EventUtil<ActionEventHandler>();

        protected override void _Start()
        {
            base._Start();
            // Done is set after Start returns, so an instant action is always done at the end of
            // activation whatever Start did.
            this.Done = true;
        }

        protected void RaiseActionDone()
        {
            ActionDone.Invoke(new object[] { this });
        }

        /// <summary>
        /// Inside Deactivate this runs Complete, then raises ActionDone, and only afterwards does
        /// Deactivate raise ActionDeactivated.
        /// </summary>
        protected override void _Complete()
        {
            base._Complete();
            RaiseActionDone();
        }
    }
}
