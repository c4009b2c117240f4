using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.PS3
{
	/// <summary>
	/// Always reports High. SetQuality ignores the configured level and applies a depth texture and
	/// shader LOD 500 without changing the QualitySettings level.
	/// </summary>
	public class Ps3QualityManager : QualityManager
	{
		public Ps3QualityManager( AbstractGameApplication application ) : base( application ) { }
	
		// This ensures that games are visually equivalent when played on different machines.
		public override QualityLevel GetCurrentQualityLevel()
		{
			return QualityLevel.High;		
		}

		protected override void SetQuality ()
		{
			if( Application.CameraManager.CurrentCamera != null ) Application.CameraManager.CurrentCamera.Camera.depthTextureMode = DepthTextureMode.Depth;
			Shader.globalMaximumLOD = 500;
		}
	}
}
