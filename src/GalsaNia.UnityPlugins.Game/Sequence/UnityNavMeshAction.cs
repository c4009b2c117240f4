/*
 * Sequence action whose start only logs a warning that the NavMesh action is unsupported;
 * SetApplication just stores the given application.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game.Sequence;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
	public class UnityNavMeshAction : NavMeshAction, IUnityAction
	{
		private AbstractGameApplication _application;

		public void SetApplication (AbstractGameApplication application)
		{ 
            // NavMesh action is deprecated.
            _application = application;
		}

        protected override void Start()
        {
            Debug.LogWarning("The NavMesh action is no longer supported!");
        }
    }
}
