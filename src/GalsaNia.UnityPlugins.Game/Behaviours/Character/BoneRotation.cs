/*
 * While OverrideRotation is set, each LateUpdate resets Joint to the rotation of a copy made in
 * Awake, then adds the accumulated angles.
 */
namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
	using UnityEngine;

	public class BoneRotation : MonoBehaviour
	{
		public Transform Joint = null;
		private Transform _myJoint = null;
		public bool OverrideRotation = false;
		public float DRX = 0;
		float _RX = 0;
		public float DRY = 0;
		float _RY = 0;
		public float DRZ = 0;
		float _RZ = 0;

		void Awake()
		{
			_myJoint = Instantiate(Joint) as Transform;
		}

		public void LateUpdate()
		{
			if (OverrideRotation)
			{
				Joint.localRotation = _myJoint.localRotation;
				float dTime = Time.deltaTime;
				// Degrees per second, wrapped at 360: DRY 90 gives 180 after two seconds.
				_RX = (_RX + dTime * DRX) % 360;
				_RY = (_RY + dTime * DRY) % 360;
				_RZ = (_RZ + dTime * DRZ) % 360;

				Joint.Rotate(_RX, _RY, _RZ, Space.Self);
			}
		}
	}

}
