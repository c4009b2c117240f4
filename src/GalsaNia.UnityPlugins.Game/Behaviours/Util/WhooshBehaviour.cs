/*
 * Keeps this object five units in front of the current camera each frame, with its forward
 * pointing opposite the camera's horizontal view; skipped while no camera is current.
 */
using UnityEngine;

using GalsaNia.UnityPlugins.Game;
namespace GalsaNia.UnityPlugins.Game.Behaviours.Util
{
	public class WhooshBehaviour : MonoBehaviour
	{
		void Update()
		{
			if (AbstractGameApplication.Instance.CameraManager.CurrentCamera == null)
				return;

			Camera cam = AbstractGameApplication.Instance.CameraManager.CurrentCamera.Camera;
			transform.position = cam.transform.position + (cam.transform.forward * 5f);
			Vector3 f = cam.transform.forward;
			f.y = 0;
			f.Normalize();
			transform.LookAt(transform.position - f, Vector3.up);
		}
	}
}
