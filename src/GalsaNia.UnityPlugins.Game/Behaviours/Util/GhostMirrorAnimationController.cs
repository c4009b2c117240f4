/*
 * Pushes four shader floats to this object's material every frame. When makePersistent is set and
 * a persistence state is attached, it also stores them in that state.
 */
using UnityEngine;
using GalsaNia.Game.Core.Game;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Util
{
	internal class GhostMirrorAnimationController : MonoBehaviour, IPersistenceBehaviour
	{
		public float SignR = 0;
		public float SignG = 0;
		public float SignB = 0;
		public float MistStrength = 0;
		public bool useSharedMaterial = true;
	    public bool makePersistent = false;

        private PersistenceState _state;

		public void Update()
		{
			Material material;
			// The shared material changes every renderer that uses it; renderer.material gives
			// this renderer its own instance.
			if (useSharedMaterial)
				material = renderer.sharedMaterial;
			else
				material = renderer.material;

			if (material == null)
			{
				Debug.LogWarning("Can't find material on " + name + ", can't set property.");
			}
			else
			{
				material.SetFloat("_MistStrength", MistStrength);
				material.SetFloat("_SignR", SignR);
				material.SetFloat("_SignG", SignG);
				material.SetFloat("_SignB", SignB);

                if (makePersistent && _state != null)
                {
                    _state.SetData("_MistStrength", "value", MistStrength);
                    _state.SetData("_SignR", "value", SignR);
                    _state.SetData("_SignG", "value", SignG);
                    _state.SetData("_SignB", "value", SignB);
                }
			}
		}


        /// <summary>
        /// Stored values replace the inspector values, with the current fields as defaults for
        /// missing entries.
        /// </summary>
        public void SetPersistence(PersistenceState state)
        {
            _state = state;
            MistStrength = _state.GetData("_MistStrength", "value", MistStrength);
            SignR = _state.GetData("_SignR", "value", SignR);
            SignG = _state.GetData("_SignG", "value", SignG);
            SignB = _state.GetData("_SignB", "value", SignB);
        }
    }
}
