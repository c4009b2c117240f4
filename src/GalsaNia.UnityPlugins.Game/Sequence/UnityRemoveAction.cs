/*
 * Sequence remove action that, on start, looks up its scene object by id through the application's
 * scene manager and disables it, passing IgnoreSfx; it does nothing if the object is not found.
 * SetApplication must be called before Start.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game.SceneObjects;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityRemoveAction : RemoveAction, IUnityAction
    {
        AbstractGameApplication _application;

        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }

        protected override void Start()
        {
            SceneObjectBase obj = _application.SceneManager.GetObject(SceneObjectId);
            if (obj != null)
                obj.DisableAsset(IgnoreSfx);
        }
    }
}
