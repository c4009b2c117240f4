/*
 * Debug view page for action sequences. While the game context's sequence player is active, it
 * lists each playing sequence as text built by GetSequenceInfoString. When the player is idle and
 * the debug level is Development, it offers a text field and a button that fetch a sequence by id
 * from the ActionSequencePool and play it on the main channel. PrintSequenceAction adds detail
 * lines for speech, animation and visual state actions.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Assets.Sequence;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game;
using System;
using System.Linq;
using UnityEngine;


namespace GalsaNia.UnityPlugins.Game.DebugView
{
    public class SequenceDebugMode : DebugMode
    {
        /// <summary>
        /// Holds the typed id between GUI calls so the input persists across repaints; it starts
        /// empty.
        /// </summary>
        private string _triggeredSequenceId = "";

        public override string Description
        {
            get { return ""; }
        }

        public override string Name
        {
            get { return "Sequence"; }
        }

        public SequenceDebugMode(DebugView view)
            : base(view)
        {
        }

        public override void PrintContent()
        {
            GUILayout.BeginVertical(GetBackgroundStyle());
            // Without a game context only the empty background group is drawn, and BeginVertical
            // and EndVertical stay paired.
            if (View.Application.GameContext != null)
            {
                ActionSequencePlayer player = View.Application.GameContext.SequencePlayer;
                if (player.IsActive)
                {
                    foreach (ActionSequence seq in player.PlayingSequences)
                    {
                        GUILayout.Label(GetSequenceInfoString(seq));
                    }
                }
                else
                {
                    // Manual triggering is offered only at the Development debug level; any other
                    // level just reports that nothing is playing.
                    if (View.Application.GetDebugLevel() == DebugLevel.Development)
                    {
                        GUILayout.Label("Sequence ID:");
                        _triggeredSequenceId = GUILayout.TextArea(_triggeredSequenceId);
                        if (GUILayout.Button("Trigger Sequence"))
                        {
                            // If the lookup returns null, the click has no effect; otherwise the
                            // sequence is played on the main channel.
                            ActionSequence seq = PoolManager.Instance.GetPool<ActionSequencePool>().GetTypedAssetById(_triggeredSequenceId);
                            if (seq != null) player.PlaySequence(seq, ActionSequencePlayer.MAIN_CHANNEL);
                        }
                    }
                    else
                    {
                        GUILayout.Label("no active sequences");
                    }
                }
            }
            GUILayout.EndVertical();
        }

        public override void Update() { }

        /// <summary>
        /// Builds a multi-line report: the id and a hash rule, then the Active, Pending and Pending
        /// Groups sections, each written only when non-empty and each followed by a blank line,
        /// then two more line breaks at the end.
        /// </summary>
        public static string GetSequenceInfoString(ActionSequence seq)
        {
            string info = seq.Id + Environment.NewLine + "#######" + Environment.NewLine;

            if (seq.ActiveActions.Count > 0)
            {
                info += "Active:" + Environment.NewLine;
                foreach (SeqAction action in seq.ActiveActions)
                {
                    info += " * " + PrintSequenceAction(action) + Environment.NewLine;
                }
                info += Environment.NewLine;
            }

            if (seq.PendingActions.Count() > 0)
            {
                info += ("Pending:" + Environment.NewLine);
                foreach (SeqAction action in seq.PendingActions)
                {
                    // MayActivate is called again each time the report is built, so the flag
                    // reflects the current GUI frame.
                    info += PrintSequenceAction(action) + " [mayActivate: " + action.MayActivate() + "]" + Environment.NewLine;
                }
                info += Environment.NewLine;
            }

            if (seq.PendingSyncGroups.Count() > 0)
            {
                info += ("Pending Groups:" + Environment.NewLine);
                foreach (SeqActionSyncGroup syncGroup in seq.PendingSyncGroups)
                {
                    // A group whose id is null or empty is labelled as generated; the number in
                    // parentheses is its action count.
                    string groupId = string.IsNullOrEmpty(syncGroup.Id) ? "* generated *" : syncGroup.Id;
                    info += groupId + " (" + syncGroup.Actions.Count + ")" + Environment.NewLine;
                    foreach (SeqAction action in syncGroup.Actions)
                    {
                        info += "  - " + PrintSequenceAction(action) + " [mayActivate: " + action.MayActivate() + "]" + Environment.NewLine;
                    }
                }
                info += Environment.NewLine;
            }

            info += Environment.NewLine + Environment.NewLine;

            return info;
        }

        /// <summary>
        /// Starts with the type and id, then adds one line for each matching kind, so an action
        /// that is both IAnimationUser and IVisualStateUser gets both lines.
        /// </summary>
        private static string PrintSequenceAction(SeqAction action)
        {
            string text = action.Type + " (" + action.Id + ")";
            if (action is SpeachAction)
            {
                text += Environment.NewLine + (action as SpeachAction).Text.AssetId;
            }
            if (action is IAnimationUser)
            {
                text += Environment.NewLine + (action as IAnimationUser).GetSceneObjectId() + " -> " + (action as IAnimationUser).GetAnimation();
            }
            if (action is IVisualStateUser)
            {
                text += Environment.NewLine + (action as IVisualStateUser).GetSceneObjectId() + " -> " + (action as IVisualStateUser).GetVisualState();
            }

            return text;
        }
    }
}
