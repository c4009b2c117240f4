/*
 * Base for MonoBehaviours whose rendering can be set to a quality level.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	public abstract class RenderBehaviour : MonoBehaviour
	{
		public abstract QualityManager.QualityLevel Quality { set; }
	}
}
