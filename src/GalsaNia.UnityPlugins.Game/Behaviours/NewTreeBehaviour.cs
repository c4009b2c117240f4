/*
 * Sways a hierarchy of transforms like a tree in wind. Start walks every descendant, adds a
 * TreeElementBehaviour where none exists, and records its world position at that moment. Each
 * Update recomputes every descendant from those recorded positions. The offset from the parent is
 * rotated about an axis perpendicular to the wind. The angle grows by bendingFactor per level and
 * swings with a sine of height along the wind and of time.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
public class NewTreeBehaviour : MonoBehaviour {
	public float bendingFactor = 0f;
	public Vector3 windDirection = Vector3.up;
	public float wavingSpeed = 0f;
	public float wavingSize = 1f;

	// Use this for initialization
	public void Start () {
		SetChildBehaviour(this.transform);
	}

	void SetChildBehaviour(Transform transform)
	{
		int childCount = transform.childCount;
		for(int i=0;i<childCount;i++)
		{
			Transform child = transform.GetChild(i);

			TreeElementBehaviour obj = child.gameObject.GetComponent<TreeElementBehaviour>();
			if(obj == null)
				obj = child.gameObject.AddComponent<TreeElementBehaviour>();

			obj.originalPosition = child.position;

			SetChildBehaviour(child);
		}
	}


	public void Update () {
		RotateChildren(this.transform, bendingFactor);
	}

	void RotateChildren(Transform transform, float angle)
	{
		TreeElementBehaviour parentBehaviour = transform.gameObject.GetComponent<TreeElementBehaviour>();

		int childCount = transform.childCount;
		for(int i=0;i<childCount;i++)
		{
			Transform child = transform.GetChild(i);

			TreeElementBehaviour childBehaviour = child.gameObject.GetComponent<TreeElementBehaviour>();

			// When the parent has no TreeElementBehaviour, its current position is used as the
			// origin instead.
			Vector3 originalLocalPosition = childBehaviour.originalPosition - (parentBehaviour == null ? transform.position : parentBehaviour.originalPosition);
			Vector3 originalLocalOrthogonalAxis = Vector3.Cross(-windDirection, originalLocalPosition);
			// Height along the wind phases the sine, so elements at different heights swing out of
			// step.
			float distanceToRoot = Vector3.Dot(childBehaviour.originalPosition, windDirection);

			
			Matrix4x4 m = Matrix4x4.TRS( new Vector3(), Quaternion.AngleAxis(angle * Mathf.Sin(distanceToRoot*wavingSize + Time.time * wavingSpeed), 
			                                                     originalLocalOrthogonalAxis),
			                            Vector3.one);
			
			// X and Z keep the rest offset, and only the height comes from the rotated vector.
			child.position =  transform.position + new Vector3(originalLocalPosition.x, m.MultiplyVector(originalLocalPosition).y, originalLocalPosition.z);

			RotateChildren(child, angle + bendingFactor);
			
		}
	}

	public void OnDrawGizmos() {
		Gizmos.color = (Color.white);
		DrawGizmosToChildren(this.transform);
	}

	void DrawGizmosToChildren(Transform transform)
	{
		
			Gizmos.DrawWireSphere (transform.position, 0.1f);
			int childCount = transform.childCount;
			for(int i=0;i<childCount;i++)
			{
				Transform child = transform.GetChild(i);
				Gizmos.DrawLine(transform.position, child.position);
				DrawGizmosToChildren(child);
			}
	}
}
}
