/*
 * Extends the sequence player so that starting a sequence first preloads the animations and visual
 * states its actions need on the scene objects' auto-animation controllers. Stopping a sequence
 * releases it from every such controller in the scene. Each action's scene object is found through
 * the scene manager by its id. Sequences whose Id is null are never preloaded or released.
 */
using System;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Sequence;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation;
using UnityEngine;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.SceneObjects;

namespace GalsaNia.UnityPlugins.Game
{
    public class UnitySequencePlayer:ActionSequencePlayer
    {
        #region Fields
        private AbstractGameApplication _application;

        #endregion

        #region Construction
        public UnitySequencePlayer(AbstractGameApplication application, GameContext context):base(context) {
			_application = application;
		}
        #endregion

        ///
        /// CONTROL
        ///

        protected override void StartSequence(ActionSequence seq, int channel)
        {
            // Preloading happens before the base class starts the sequence, so the controllers
            // already hold the resources when its first action runs.
            CollectResources(seq);
            base.StartSequence(seq, channel);
        }

        protected override void StopSequence(ActionSequence seq, int channel)
        {
            // The release happens before the base class stops the sequence.
            ReleaseResources(seq);
            base.StopSequence(seq, channel);
        }

        /// <summary>
        /// Used to preload an idle sequence. Can safely be called per udpate. But should mainly be called only on scene load.
        /// </summary>
        public void PreloadActiveSequence()
        {
            // Only the head of the queue stored under key -1 is examined, without dequeuing it, so
            // repeated calls preload the same sequence again.
            if (sequenceQueues.ContainsKey(-1) && sequenceQueues[-1].Count > 0)
                CollectResources(sequenceQueues[-1].Peek());
        }

        ///
        /// IMPLEMENTATION
        ///

        private void CollectResources(ActionSequence seq)
        {
            if(seq.Id == null) return;
            // grab resource, what thid seq is using
            foreach (SeqAction seqAction in seq.GetActions())
            {
                // An action can implement both interfaces and then triggers both preloads.
                if (seqAction is IAnimationUser)
                    LoadAnimation(seq, seqAction as IAnimationUser);

                if (seqAction is IVisualStateUser)
                    LoadVisualState(seq, seqAction as IVisualStateUser);
            }
            
        }

        private void ReleaseResources(ActionSequence seq)
        {
            // The release is sent to every AbstractAutoAnimationController in the scene, not just
            // to those that CollectResources preloaded.
            if(seq.Id == null) return;
            // release all AutoAnimationController given that sequence
            foreach(AbstractAutoAnimationController anim in UnityEngine.Object.FindSceneObjectsOfType(typeof(AbstractAutoAnimationController)))
                anim.ReleaseSequence(seq);
        }

        private void LoadAnimation(ActionSequence seq, IAnimationUser animationAction)
        {
            // An action whose scene object is not found, or that has no auto-animation controller,
            // is skipped without any error.
            SceneObjectBase obj = _application.SceneManager.GetObject(animationAction.GetSceneObjectId());
            if(obj != null) {
                AbstractAutoAnimationController animController = obj.GameObject.GetComponent<AbstractAutoAnimationController>();
                if(animController != null)
                    animController.PreloadAnimation(seq, animationAction.GetAnimation(), false);
            }
        }

        private void LoadVisualState(ActionSequence seq, IVisualStateUser visualStateAction)
        {
            SceneObjectBase obj = _application.SceneManager.GetObject(visualStateAction.GetSceneObjectId());
            if (obj != null)
            {
                AbstractAutoAnimationController animController = obj.GameObject.GetComponent<AbstractAutoAnimationController>();
                if (animController != null) animController.PreloadVisualState(seq, visualStateAction.GetVisualState(), false);
            }
        }

    }
}
