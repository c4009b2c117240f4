/*
 * Sequence action that plays its Shot through the application's camera manager and marks itself
 * Done when the playback callback fires.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityCameraAnimationAction : CameraAnimationAction, IUnityAction
    {
        private AbstractGameApplication application;
        /// <summary>
        /// Has to be called before Start, or Start dereferences a null application.
        /// </summary>
        public void SetApplication(AbstractGameApplication application)
        {
            this.application = application;
        }

        protected override void Start()
        {
            application.CameraManager.PlayShotAnimation(Shot, result => Done = true, true);
        }
    }
}
