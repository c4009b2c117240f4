/*
 * Sequence action that plays an event sound on a scene object. A blocking action finishes when the
 * sound manager reports completion; a non-blocking one finishes at once.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnitySoundAction : SoundAction, IUnityAction
    {
        private AbstractGameApplication _application;

        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }

        protected override void Start()
        {
            _application.SoundManager.PlayEventSound(SceneObjectId, SoundId, Volume, OnComplete);
            if (!Blocking)
                Done = true;
        }

        private void OnComplete(ApplicationActionResult result)
        {
            // Covers the completion callback arriving after a non-blocking action has already
            // finished.
            if (!Done)
                Done = true;
        }
    }
}
