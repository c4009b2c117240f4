/*
 * Sequence action that switches a sub-object of a scene object on or off when the action starts.
 * It looks the object up through the application's scene manager.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game.SceneObjects;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnitySubObjectAction : SubObjectAction, IUnityAction
    {
        private AbstractGameApplication _application;
        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }

        protected override void Start()
        {
            base.Start();
            // `SetApplication` must have been called before `Start`. If no object has this id, the
            // action does nothing.
            SceneObjectBase sceneObject = _application.SceneManager.GetObject(SceneObjectId);
            if (sceneObject != null)
            {
                if (Enable)
                    sceneObject.EnableSubObject(SubObjectId);
                else
                    sceneObject.DisableSubObject(SubObjectId);
            }
        }
    }
}
