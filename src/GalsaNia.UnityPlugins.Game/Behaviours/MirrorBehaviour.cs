/*
 * Renders a planar reflection: a second camera mirrors the current game camera across the plane of
 * mirrorAxis and draws into a render texture that this object's material reads as _Realtime.
 * QualityManager sets the texture size and re-creates the texture on each quality change.
 * CameraManager supplies the camera, and Update does nothing until one is set.
 */
using System;
using System.Linq;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.PostFX;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	[ExecuteInEditMode]
	public class MirrorBehaviour : MonoBehaviour, IApplicationComponentBehaviour <CameraManager>, IApplicationComponentBehaviour <QualityManager>
	{
		private CameraManager	cameraManager;
		private QualityManager	qualityManager;

		private bool			isDirect3D		= false;
		public float			offsetX			= 0;
		public float			offsetY			= 0;
		public float			clipZOffset		= -0.2f;

		public Camera			mirrorCamera;
		public Transform		mirrorAxis;

		Vector3					intersection;
	
		public void Start()
		{
			// Direct3D is detected from the device version string; only then can the reflection
			// need a vertical flip.
			isDirect3D = SystemInfo.graphicsDeviceVersion.ToLowerInvariant().Contains("direct");
		}

		public void OnDestroy()
		{
			if (qualityManager != null)
				qualityManager.OnQualityChanged -= OnQualityChanged;
		}

		public void SetComponent(QualityManager component)
		{
			// Unsubscribing first keeps a replaced manager from calling into this object.
			if (qualityManager != null)
				qualityManager.OnQualityChanged -= OnQualityChanged;

			if (component != null)
			{
				qualityManager = component;
				qualityManager.OnQualityChanged += OnQualityChanged;
				SetupRenderTextureByQuality(qualityManager.CurrentQuality);
			}
		}

		void OnQualityChanged(object sender, QualityManager.QualityLevel e)
		{
			SetupRenderTextureByQuality(e);
		}

		void SetupRenderTextureByQuality(QualityManager.QualityLevel quality)
		{
			int texSize = 512;

			switch (quality)
			{
			case QualityManager.QualityLevel.High:
			case QualityManager.QualityLevel.Ultra:
				// High and Ultra get a 1024-pixel square texture, every other level 512.
				texSize = 1024;
				break;

			default:
				texSize = 512;
				break;
			}

			// The old texture is destroyed before one of the new size is created.
			if (mirrorCamera.targetTexture != null)
				DestroyImmediate(mirrorCamera.targetTexture, true);

			Debug.Log("Setting MirrorTexture to " + texSize + " due to quality of " + quality);
			mirrorCamera.targetTexture = new RenderTexture(texSize, texSize, 16);
			renderer.sharedMaterial.SetTexture("_Realtime", mirrorCamera.targetTexture);
		}
	
		public void OnDisable()
		{
			if (mirrorCamera != null)
				mirrorCamera.enabled = false;
		}

		public void Update()
		{
			if (cameraManager == null || cameraManager.CurrentCamera == null)
				return;

			mirrorCamera.enabled = enabled;
			Camera cam = cameraManager.CurrentCamera.Camera;
			ImageEffects iea = cam.gameObject.GetComponent <ImageEffects>();

			bool flipY = false;
			if (isDirect3D)
			{
				flipY = iea != null && iea.enabled;
			}

			// Distance along the camera's forward ray to the mirror plane; the resulting
			// intersection is drawn only as a gizmo.
			float dist = Vector3.Dot(mirrorAxis.position - cam.transform.position, mirrorAxis.forward) / Vector3.Dot(cam.transform.forward, mirrorAxis.forward);
			intersection = cam.transform.position + dist * cam.transform.forward;

			float distZ = Vector3.Dot(cam.transform.position, mirrorAxis.forward);
			Vector3 camPosMirrored = cam.transform.position + ((mirrorAxis.forward * distZ) * -2f);

			float distY = Vector3.Dot(cam.transform.up, mirrorAxis.forward);
			Vector3 camUpMirrored = cam.transform.up + ((mirrorAxis.forward * distY) * -2f);

			Vector3 fromCamToIsection = intersection - camPosMirrored;
			float isectionDist = fromCamToIsection.magnitude;

			// we use the following matrix to "invert" the Z component of the object position relative to the cam
			// ie: we calculate 'where would the camera AT THE INTERSECTION POINT see our scene if it was looking towards us'
			mirrorCamera.worldToCameraMatrix = cam.worldToCameraMatrix * mirrorAxis.localToWorldMatrix * Matrix4x4.Scale(new Vector3(1, 1, -1)) * mirrorAxis.worldToLocalMatrix;

			// Frustum bounds centred on offsetX and offsetY in pixels; only their ratios c and d
			// are used. For example, offsetX 100 on a 1000-pixel-wide screen gives c = 200 / 1000
			// = 0.2.
			float left = offsetX - Screen.width / 2;
			float right = offsetX + Screen.width / 2;
			float bottom = offsetY - Screen.height / 2;
			float top = offsetY + Screen.height / 2;

			// The near plane sits at the mirror's depth along the view direction, moved by
			// clipZOffset, so the reflection is cut near the mirror rather than at the camera.
			float znear = Vector3.Dot(mirrorAxis.position - cam.transform.position, cam.transform.forward) + clipZOffset;

			// a and b copy the game camera's scale so field of view and aspect match. e and f are
			// the usual perspective depth terms for znear and the far plane.
			float a = cam.projectionMatrix[0, 0];
			float b = cam.projectionMatrix[1, 1];
			float c = (right + left) / (right - left);
			float d = (top + bottom) / (top - bottom);
			float e = -(cam.farClipPlane + znear) / (cam.farClipPlane - znear);
			float f = -(2.0f * cam.farClipPlane * znear) / (cam.farClipPlane - znear);
			float g = -1f;
			Matrix4x4 M = new Matrix4x4();
			M[0, 0] = a;
			M[0, 1] = 0;
			M[0, 2] = c;
			M[0, 3] = 0;
			M[1, 0] = 0;
			M[1, 1] = b;
			M[1, 2] = d;
			M[1, 3] = 0;
			M[2, 0] = 0;
			M[2, 1] = 0;
			M[2, 2] = e;
			M[2, 3] = f;
			M[3, 0] = 0;
			M[3, 1] = 0;
			M[3, 2] = g;
			M[3, 3] = 0;

			// Negating x undoes the left-right swap that the reflection puts into the view matrix.
			mirrorCamera.projectionMatrix = Matrix4x4.Scale(new Vector3(-1f, 1f, 1f)) * M;

			// The flip is passed as a pair of values: -1 and 1 when flipped, otherwise 1 and 0.
			renderer.sharedMaterial.SetFloat("_FlipYM", flipY ? -1 : 1);
			renderer.sharedMaterial.SetFloat("_FlipYB", flipY ? 1 : 0);
			renderer.sharedMaterial.SetFloat("_OffsetX", offsetX / Screen.width);
			renderer.sharedMaterial.SetFloat("_OffsetY", offsetY / Screen.height);
		}

		public void SetComponent(CameraManager component)
		{
			cameraManager = component;
		}

		public void OnDrawGizmos()
		{
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(intersection, 0.1f);
		}
	}
}
