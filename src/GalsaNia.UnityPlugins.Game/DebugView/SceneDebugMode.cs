/*
 * Builds a debug view mode that lists the scene assets held in the scene pool as clickable
 * options, each starting a default scene change to that scene. It also prints the current chapter
 * name and scene id above the list. The option list is rebuilt on every scene change, so it
 * reflects the pool at that moment. If the pool is absent, only the header is shown.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.UnityPlugins.Game.SceneChange;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
    internal class SceneDebugMode : DebugMode
    {
        private OptionsCollection _options;

        public override string Name
        {
            get { return "Scene"; }
        }

        public override string Description
        {
            get { return ""; }
        }

        public SceneDebugMode(DebugView view) : base(view)
        {
            _options = new OptionsCollection();
        }

        public override void OnSceneChanged(SceneChangeRequest request)
        {
            base.OnSceneChanged(request);

            _options.Clear();

            _options.AddHeader("Available Scenes:");

            if (PoolManager.Instance.HasPool<ScenePool>())
            {
                Asset[] sceneAssets = PoolManager.Instance.GetPool<ScenePool>().GetAssets();
                foreach (Scene scene in sceneAssets)
                {
                    // Copying the id into a per-iteration local gives each delegate its own
                    // captured scene id.
                    string sceneId = scene.Id;
                    _options.AddOption(sceneId,
                    delegate
                    {
                        View.Application.SceneManager.ChangeScene(SceneChangeFactory.BuildDefaultSceneChange(sceneId));
                    });
                }
            }
        }

        public override void Update()
        {
            _options.Update();
        }

        public override void PrintContent()
        {
            // Without an application and game context, only a placeholder label is drawn and the
            // option list stays hidden.
            if (View.Application != null && View.Application.GameContext != null)
            {
                string chapterName = View.Application.GetCurrentChapterName();
                string sceneId = View.Application.GameContext.CurrentScene.Id;

                GUILayout.BeginVertical(GetBackgroundStyle());
                GUILayout.Label("Chapter:\n" + chapterName);
                GUILayout.Label("Scene:\n" + sceneId);
                GUILayout.Label(" ");
                GUILayout.EndVertical();

                _options.PrintContent();
            }
            else
            {
                GUILayout.Label("Logic not loaded!");
            }
        }
    }
}
