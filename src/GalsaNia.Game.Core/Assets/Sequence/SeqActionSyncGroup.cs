using System.Collections.Generic;
using System.Linq;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
#pragma warning disable 1591 

namespace GalsaNia.Game.Core.Assets.Sequence
{
    /// <summary>
    /// Groups actions that must start together. Once every action reports MayActivate, they go to
    /// the owner in a single Activate call.
    /// </summary>
    public class SeqActionSyncGroup
    {
        /// <summary>
        /// the Sequence that this sharedaction belong to
        /// </summary>
        private ActionSequence owner;

        /// <summary>
        /// the id of this sharedaction
        /// </summary>
        private string groupId;

        /// <summary>
        /// the actions that this sharedaction holds
        /// </summary>
        private List<SeqAction> actions;

        private bool done;

        public bool Done { get { return done; } }
        public string Id { get { return groupId; } }

        public List<SeqAction> Actions { get { return actions; } }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="owner">the sequence of which this sharedaction belong to</param>
        /// <param name="action">the action of which this sharedaction will enclose</param>
        public SeqActionSyncGroup(ActionSequence owner, SeqAction action)
        {
            done = false;
            this.owner = owner;
            actions = new List<SeqAction>();
            actions.Add(action);
            // Each enclosed action is prepared as soon as it joins the group.
            action.PrepareActivation();
        }

        /// <summary>
        /// constructor for ActionSyncsnode multiload from xml file. all actions with gorupId of this actionsync will be enclosed by this actionsync.
        /// </summary>
        /// <param name="owner">the owning sequence</param>
        /// <param name="groupId">the group id</param>
        public SeqActionSyncGroup(ActionSequence owner, string groupId)
        {
            done = false;
            this.owner = owner;
            this.groupId = groupId;
            actions = owner.GetActionByGroupId(groupId);
            actions.ForEach( delegate(SeqAction action)
            {
                action.PrepareActivation();
            }
                            );
        }

        public void CheckActions()
        {
            // Once done, further checks do nothing, so a group activates at most once.
            if (!done)
            {
                // TrueForAll is true for an empty list, so a group with no actions activates on
                // the first check.
                if (actions.TrueForAll(delegate(SeqAction action)
                {
                    return action.MayActivate();
                }))
                {
                    //all actions are ready for activation and started
                    Activate();
                }
            }
        }

        private void Activate()
        {
            owner.Activate(actions);
            // Set only after owner.Activate returns, so if that call throws, the next check tries
            // again.
            done = true;
        }
    }
}
