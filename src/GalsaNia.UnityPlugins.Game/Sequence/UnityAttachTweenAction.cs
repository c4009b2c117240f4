/*
 * Sequence action that attaches a scene object to an attachment over TransitionDuration.
 * SetApplication must run before Start, because Start reads the scene manager from the
 * application.
 */
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Assets;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityAttachTweenAction : AttachTweenAction, IUnityAction
    {
        private AbstractGameApplication _application;

        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }

        protected override void Start()
        {
            base.Start();
            SceneObjectBase obj = _application.SceneManager.GetObject(SceneObjectId);
            if (obj != null)
            {
                // The callback marks the action done whatever result it receives. A missing object
                // finishes the action immediately.
                obj.AttachTo(AttachmentId, TransitionDuration, delegate(ApplicationActionResult result) { Done = true; });
            }
            else
                Done = true;
        }

        public override void Update(int milliseconds)
        {
            base.Update(milliseconds);
        }
    }
}
