/*
 * Sequence action that enables the asset of the scene object given by SceneObjectId; an unknown id
 * is silently ignored.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game.SceneObjects;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
	public class UnityShowAction : ShowAction, IUnityAction
	{
		#region IUnityAction implementation
		private AbstractGameApplication _application = null;

		public void SetApplication(AbstractGameApplication application)
		{
			_application = application;
		}
		#endregion


		protected override void Start ()
		{
			SceneObjectBase sceneObject = _application.SceneManager.GetObject(SceneObjectId);    
			if (sceneObject != null)
			{
				sceneObject.EnableAsset();
			}
		}
	}
}
