/*
 * Collider trigger that asks the CameraManager to switch to ToShot when something enters it while
 * FromShot is current; the manager arrives through SetComponent, and entries before that are
 * ignored.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Trigger
{
	[AddComponentMenu("GalsaNia/Trigger/Shot Change Trigger")]
	[RequireComponent(typeof(Collider))]
	public class ShotChangeTrigger : MonoBehaviour, IApplicationComponentBehaviour<CameraManager>
	{
		private CameraManager _cameraManager;
		public string FromShot;
		public string ToShot;
		public bool tween = false;

		public void Start()
		{
			// Forces trigger mode so that entering fires OnTriggerEnter instead of a physical
			// collision.
			collider.isTrigger = true;
		}

		public void SetComponent(CameraManager component)
		{
			_cameraManager = component;
		}

		public void OnTriggerEnter(Collider other)
		{
			if (_cameraManager == null)
				return;

			//can't use OnMouseDown here, since the collider only has to be hit by the camera raycast
			if (!_cameraManager.Control.MayInteract(BlockOperations.Gui))
				return;

			if ((_cameraManager.CurrentCamera.ShotName == FromShot) && !string.IsNullOrEmpty(ToShot) && !_cameraManager.ShotChangeBlocked)
				_cameraManager.ShotChangeTriggered(ToShot, gameObject);
		}
	}
}
