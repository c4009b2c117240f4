/*
 * Runs a sequence animation step on a scene object found through the application's SceneManager;
 * SetApplication must come first, since every override dereferences _application.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
	public class UnityAnimationAction : AnimationAction, IUnityAction
	{
        private AbstractGameApplication _application;

        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }

        public override void PrepareActivation()
        {
			var obj = _application.SceneManager.GetObject(SceneObjectId);
			if (obj != null) obj.PrepareAnimation(AnimationName, true);
        }

		public override bool MayActivate()
		{
			SceneObjectBase obj = _application.SceneManager.GetObject(SceneObjectId);
			if (obj != null)
				return obj.CanPlayAnimation(AnimationName);
			else return base.MayActivate();
		}

		protected override void Start()
		{
            SceneObjectBase obj = _application.SceneManager.GetObject(SceneObjectId);
			if (obj != null)
				obj.PlayAnimation(AnimationName, Force, callback => Done = true);
			else
			{
				Debug.Log("Unable to find SceneObject '" + SceneObjectId + "'");
				Done = true;
			}
		}
		
	}
}
