/*
 * Configures the game application for Android: it maps abstract application components to platform
 * classes, sets data, user and packed-data paths, and on startup adds the debug view and network
 * object. Until the application is initialized, each update only activates components;
 * ComponentInitialized moves finished components from pending to initialized and marks the
 * application ready once nothing is pending or uninitialized.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.ApplicationComponents.Android;
using GalsaNia.UnityPlugins.Game.ApplicationComponents.IOS;
using GalsaNia.UnityPlugins.Game.ApplicationComponents.Tablets;
using GalsaNia.UnityPlugins.Game.DebugView;
using GalsaNia.UnityPlugins.Game.Media;
using GalsaNia.UnityPlugins.Game.Network;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.View;
using GalsaNia.UnityPlugins.Game.View.iOS;

namespace GalsaNia.UnityPlugins.Game.GameApplications
{
	public class AndroidGameApplication : PlatformGameApplication
	{
		protected override void CreateApplicationComponents ()
		{
			// The resource preparer is created ahead of the components the base class creates.
			CreateComponent<AndroidResourcePreparer>();
			base.CreateApplicationComponents ();
		}

		/// <summary>
		/// Picks a concrete class by comparing the requested type; several slots reuse iOS or
		/// tablet classes. Any type not listed falls through to the base factory.
		/// </summary>
		protected override ComponentType InstantiateComponent<ComponentType>()
		{
			if( typeof( ComponentType ) == typeof( AbstractVideoPlayer ) )
				return new IosVideoPlayer(this) as ComponentType;
			else if( typeof( ComponentType ) == typeof( InputManager ) )
				return new IosInputManager(this) as ComponentType;
			else if( typeof( ComponentType ) == typeof( Config ) )
				return new AndroidConfig(this) as ComponentType;
			else if( typeof( ComponentType ) == typeof( StartScreenView ) )
				return new IOSStartScreenView(this) as ComponentType;
			else if( typeof( ComponentType ) == typeof( ResourceManager ) )
				return new AndroidResourceManager(this) as ComponentType;
			else if( typeof( ComponentType ) == typeof( FilterManager ) )
				return new IosFilterManager(this) as ComponentType;
			else if( typeof( ComponentType ) == typeof( BusyView ) )
				return new IosBusyView(this) as ComponentType;
			else if( typeof( ComponentType ) == typeof( BookMenuViewManager ) )
				return new AndroidBookMenuViewManager(this) as ComponentType;
			else if( typeof( ComponentType ) == typeof( ChapterLoader ) )
				return new AndroidChapterLoader(this) as ComponentType;
			else if( typeof( ComponentType ) == typeof( LoadingScreenView ) )
				return new TabletsLoadingScreenView(this) as ComponentType;
			else if( typeof( ComponentType ) == typeof( GuiElementFactory ) )
				return new TabletsGuiElementFactory(this) as ComponentType;
			else if( typeof( ComponentType ) == typeof( FileSystem ) )
				return new AndroidFileSystem(this) as ComponentType;
			else if( typeof( ComponentType ) == typeof( SceneManager ) )
				return new AndroidSceneManager( this ) as ComponentType;
			else if( typeof( ComponentType ) == typeof( NotificationManager) )
				return new AndroidNotificationManager( this ) as ComponentType;
			else if( typeof( ComponentType ) == typeof( AppRater ) )
				return new AndroidAppRater(this) as ComponentType;
			return base.InstantiateComponent<ComponentType>();
		}

		/// <summary>
		/// Config values are offsets from 1; for example, a configured TextScale of 0.25 gives
		/// 1.25.
		/// </summary>
		public override float TextScale { get { return 1 + Config.Data.TextScale; } }
		public override float GuiScale { get { return 1 + Config.Data.GUIScale; } }
			
		protected override void AppPostInit ()
		{
		    // IsDebugMode returns true, so the debug view and network object are created on every
		    // start.
		    if( IsDebugMode() )
		    {
                var debugViewObject = new GameObject("debug");
		        debugViewObject.transform.parent = GeneratedGameObject.transform;
		        debugViewObject.transform.localPosition = Vector3.zero;
		        debugViewObject.transform.localRotation = Quaternion.identity;
		        DebugView = debugViewObject.AddComponent<DebugView.DebugView>();
		        DebugView.SetApplication(this);

		        var networkObject = (GameObject)Object.Instantiate(Resources.Load("prefabs/Network"));
		        networkObject.transform.parent = GeneratedGameObject.transform;
		        Network.SetNetworkSource(networkObject.GetComponent<NetworkProvider>());
		    }

		    Caching.maximumAvailableDiskSpace = 1024 * 1024 * 1024; // 1GB cache
		    Debug.Log("max cache size: " + Caching.maximumAvailableDiskSpace);

            // Base post-init runs after the debug view and cache size are set.
            base.AppPostInit();
		}

		public override string GetDataPath()
		{
			// In the editor the base data path is used; on a device, data lives in a Data folder
			// under persistentDataPath.
			if(Application.isEditor)
				return base.GetDataPath();
			else
				return PathUtil.CombinePath(new string[] {Application.persistentDataPath, "Data"});
		}

		public override string GetPackedDataPath(bool mainPackage)
		{
            // Packed data comes from the main or secondary path that OBBManager reports.
            if (mainPackage)
			    return OBBManager.GetMainDataPath();
			else
			    return OBBManager.GetSecondaryDataPath();
		}

		public override string GetEpisodeDataPath(string episode)
		{
		    if (Application.isEditor)
		        return PathUtil.CombinePath(new[] {Application.dataPath, "..", "..", ".."});

		    return PathUtil.CombinePath(new[] {GetDataPath(), episode});
		}

		public override string GetUserPath()
		{
			if(Application.isEditor)
				return base.GetDataPath();
			else
				return Application.persistentDataPath;
		}

		protected override bool IsDebugMode ()
		{
			return true;
		}

		public override DebugLevel GetDebugLevel ()
		{
			return DebugLevel.None;
		}

		public override void OnUpdate ()
		{
			if(!Initialized)
			{
				// Components are activated each frame before init, and the base update only starts
				// once Initialized is true.
				ActivateComponents();
			}
			else
			{
				base.OnUpdate();
			}
		}

		public override void ComponentInitialized (AbstractApplicationComponent component)
		{
			// Components not in the pending list are ignored, so a repeated call does nothing.
			if(_pendingComponents.Contains(component))
			{
				_pendingComponents.Remove(component);
				_initializedComponents.Add(component);
				// For example, with one pending and no uninitialized components, finishing that
				// one triggers SetApplicationInitialized.
				if(_pendingComponents.Count == 0 && _unititializedComponents.Count == 0 && !_initialized) SetApplicationInitialized();
			}
		}
	}
}
