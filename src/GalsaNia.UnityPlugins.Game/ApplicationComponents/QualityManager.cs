/*
 * Holds the quality level chosen in Config and applies it: each level sets a Unity quality index,
 * a global shader LOD and the current camera's depth texture mode. The level is then pushed to
 * every RenderBehaviour found in the scene and raised through OnQualityChanged, on init, on a
 * quality change in config, and after each scene change. For every camera shot it also sets the
 * depth texture and restores fog, either from the shot's FogOverride or from a snapshot of the
 * scene's own fog.
 */
using System;
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.Overrides;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents {
	/// <summary>
	/// Init reads Application.Config.Data, so the Config component must be present.
	/// </summary>
	[RequireApplicationComponent( typeof(Config) )]
	public class QualityManager : AbstractApplicationComponent {
		public enum QualityLevel {
			Low,
			Medium,
			High,
			Ultra
		}

		public QualityLevel[] QualityLevels {
			// Values come in declaration order from Low to Ultra, so an array index equals its
			// enum value.
			get { return Enum.GetValues( typeof(QualityLevel) ) as QualityLevel[]; }
		}

		public QualityLevel CurrentQuality {
			get { return _currentQuality; }
		}
		public EventUtil<QualityChangedEventHandler> OnQualityChanged = new EventUtil<QualityChangedEventHandler>();

		public QualityManager( AbstractGameApplication application ) : base( application ) { }

		public override void Init () {
			_currentQuality = Application.Config.Data.Quality;
			SetQuality();
			BroadcastQuality();
			base.Init();
		}

		/// <summary>
		/// Maps Unity's active quality index to the enum; index 2 gives High, and any index of 4 or
		/// more falls back to Low.
		/// </summary>
		public virtual QualityLevel GetCurrentQualityLevel() {
			int index = QualitySettings.GetQualityLevel();
			if( QualityLevels.Length > index ) {
				return QualityLevels[ index ];
			}
			return QualityLevel.Low;
		}

		public override void OnConfigChanged ( Config.ConfigData oldConfig, Config.ConfigData newConfig ) {
			base.OnConfigChanged ( oldConfig, newConfig );
			// Reapplies only when the quality differs, or when a new config arrives with no
			// previous one.
			if( ( oldConfig == null && newConfig != null ) || oldConfig.Quality != newConfig.Quality ) {
				_currentQuality = newConfig.Quality;
				SetQuality();
				BroadcastQuality();
			}
		}
		public override void OnSceneChange ( SceneChangeRequest request ) {
			// Clearing the snapshot makes the next shot capture the new scene's fog.
			_sceneFogSettings = null;
		}
		public override void OnSceneChanged ( SceneChangeRequest request ) {
			base.OnSceneChanged ( request );
			BroadcastQuality();
			// When this flag is set, shadows are switched off on every Light found after the load.
			if( _useLowQualityLighting ) {
				Light light;
				foreach( Light light_loopVariable in Object.FindObjectsOfType( typeof(Light) ) ) {
					light = light_loopVariable;
					light.shadows = LightShadows.None;
				}
			}
		}



		private void BroadcastQuality() {
			foreach( RenderBehaviour comp in Object.FindObjectsOfType( typeof(RenderBehaviour) ) ) {
				comp.Quality = _currentQuality;
			}
			OnQualityChanged.Invoke( this, _currentQuality );
		}
		public override void OnShotChanged ( SceneCamera newShot ) {
			UpdateRenderSettings( newShot );
		}
		public void UpdateRenderSettings( SceneCamera newShot ) {
			Camera camera = newShot.Camera.camera;
			// High and Ultra both compare as at least High, so both get a depth texture; Low and
			// Medium get none.
			if( _currentQuality >= QualityLevel.High ) {
				camera.depthTextureMode = DepthTextureMode.Depth;
			} else {
				camera.depthTextureMode = DepthTextureMode.None;
			}
			// The first shot after a scene change copies the scene fog. Shots without a
			// FogOverride restore that copy, so one shot's override does not carry over to the
			// next.
			if( _sceneFogSettings == null ) _sceneFogSettings = FogOverride.CopyCurrent();
			FogOverride fogOverride = newShot.GetOverride<FogOverride>();
			if( fogOverride != null ) fogOverride.Apply();
			else _sceneFogSettings.Apply();
		}

		/// <summary>
		/// Unity quality index and shader LOD for each level: Low 0 and 200, Medium 1 and 300, High
		/// 2 and 500, Ultra 3 and 500. Passing true to SetQualityLevel also applies settings that
		/// are costly to change.
		/// </summary>
		protected virtual void SetQuality() {
			switch( _currentQuality ) {
				case QualityLevel.Low:
					SetLowQuality();
					break;
				case QualityLevel.Medium:
					SetMediumQuality();
					break;
				case QualityLevel.High:
					SetHighQuality();
					break;
				case QualityLevel.Ultra:
					SetUltraQuality();
					break;
			}
		}

		private void SetLowQuality() {
			QualitySettings.SetQualityLevel( 0, true );
			if( Application.CameraManager.CurrentCamera != null ) Application.CameraManager.CurrentCamera.Camera.depthTextureMode = DepthTextureMode.None;
			Shader.globalMaximumLOD = 200;
		}

		private void SetMediumQuality() {
			QualitySettings.SetQualityLevel( 1, true );
			if( Application.CameraManager.CurrentCamera != null ) Application.CameraManager.CurrentCamera.Camera.depthTextureMode = DepthTextureMode.None;
			Shader.globalMaximumLOD = 300;
		}

		private void SetHighQuality() {
			QualitySettings.SetQualityLevel( 2, true );
			if( Application.CameraManager.CurrentCamera != null ) Application.CameraManager.CurrentCamera.Camera.depthTextureMode = DepthTextureMode.Depth;
			Shader.globalMaximumLOD = 500;
		}

		private void SetUltraQuality() {
			QualitySettings.SetQualityLevel( 3, true );
			if( Application.CameraManager.CurrentCamera != null ) Application.CameraManager.CurrentCamera.Camera.depthTextureMode = DepthTextureMode.Depth;
			Shader.globalMaximumLOD = 500;
		}

		public ImageEffectRequirement Requirements {
			get { return _currentReq; }
			set {
				_currentReq = value;
				// Setting new requirements reapplies the render settings on the current camera at
				// once.
				UpdateRenderSettings( Application.CameraManager.CurrentCamera );
			}
		}

		private QualityLevel _currentQuality;
		private bool _useLowQualityLighting = false;
		/// <summary>
		/// Null until a shot is shown in the current scene.
		/// </summary>
		private FogOverride _sceneFogSettings = null;
		private ImageEffectRequirement _currentReq = new ImageEffectRequirement();


	}
}
