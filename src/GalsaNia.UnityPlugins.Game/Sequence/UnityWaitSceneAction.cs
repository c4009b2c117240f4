/*
 * Sequence action that completes once a scene is loaded. With SceneId "any", any non-empty loaded
 * scene is enough. Otherwise both the game context's current scene and the scene manager's loaded
 * scene must have that id, checked on every Update. SetApplication must be called first.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
    public class UnityWaitSceneAction : WaitSceneAction, IUnityAction
    {
        private AbstractGameApplication _application;

        public void SetApplication(AbstractGameApplication application)
        {
            _application = application;
        }

        protected override void Start()
        {
        }

        public override void Update(int milliseconds)
        {
            base.Update(milliseconds);

            if (SceneId == "any")
            {
                if (!string.IsNullOrEmpty(_application.SceneManager.LoadedScene))
                    Done = true;
            }
            else
            {
                if (_application.GameContext.CurrentScene != null &&
                    _application.GameContext.CurrentScene.Id == SceneId &&
                    _application.SceneManager.LoadedScene == SceneId)
                    Done = true;
            }

        }
    }
}
