/*
 * Each frame, points this object's Projector at Target and excludes the parent's layer from what
 * it projects onto.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Motion {
[AddComponentMenu("GalsaNia/Character/BlobShadow")]
public class BlobShadow : MonoBehaviour {
	public GameObject Target = null;
	private Projector _proj = null;

	public void Update () {
		if (Target != null) {
			if (_proj == null) _proj = gameObject.GetComponent<Projector>();
			
			// The far clip is twice the distance, e.g. 3 units away gives 6, so the projection
			// reaches past Target.
			_proj.farClipPlane = (gameObject.transform.position - Target.transform.position).magnitude * 2;
			_proj.ignoreLayers = 1 << gameObject.transform.parent.gameObject.layer;

			gameObject.transform.LookAt(Target.transform);
		}
	}
}
}
