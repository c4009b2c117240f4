/*
 * Base class for cursor picking strategies owned by a Picking object. The owner drives them
 * through enable and disable, per-frame Update, position queries, and scene, context and shot
 * change hooks that by default do nothing. Subclasses share IsPickableSceneAsset to decide whether
 * an item may be picked in the current scene.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.PickingProvider
{
	public abstract class AbstractPickingProvider
	{
		private Picking _parent;
		protected Picking Parent { get { return _parent; } }

		public AbstractPickingProvider( Picking parent, bool enabled)
		{
			_parent = parent;
		}


		public abstract void Enable();

		public abstract void Disable();

		public virtual void Update()
		{
		}

		public virtual Vector3? GetPosition()
		{
			return null;
		}

		public virtual void OnSceneChange( SceneChangeRequest request )
		{
		}

		public virtual void OnSceneChanged( SceneChangeRequest request )
		{
		}

		public virtual void OnGameContextChanged( GalsaNia.Game.Core.Game.GameContext oldContext, GalsaNia.Game.Core.Game.GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl )
		{
		}

		public virtual void OnShotChanged( SceneCamera newShot )
		{
		}

		/// <summary>
		/// The asset must report itself pickable and, while an item is held, accept interaction
		/// with it; it then passes by the party rule below or by a location entry matching the
		/// current scene and shot.
		/// </summary>
		protected bool IsPickableSceneAsset( ItemAsset asset, ItemAsset handItem )
		{
			if ( !asset.IsPickable() ) return false;
			if ( handItem != null )
			{
				if ( !asset.Logic.CanInteractWith( handItem ) ) return false;
			}

			// We don't have to have a sceneId to pick party characters when invalid ie "inactive"
			if ( Parent.Context.Party.IsCharacterInParty( asset.Id ) )
			{
				// Both conditions must hold; a party member failing them still gets the location
				// check.
				if ( asset.CurrentState.CurrentLocation == "inactive" )
				if ( asset.CurrentState.CurrentScene == Parent.Application.GameContext.GameState.GetCurrentSceneId() ) 
					return true;
			}


			var location = PoolManager.Instance.GetPool<LocationPool>().GetTypedAssetById( asset.CurrentState.CurrentLocation );
			if ( location == null ) return false;

			var currentScene = Parent.Application.GameContext.GameState.GetCurrentSceneId();
			var currentShot = Parent.Application.GameContext.GameState.GetCurrentShot();
			for( int i = 0; i < location.Locations.Count; i += 1 )
			{
				if ( location.Locations[i].SceneId == currentScene && location.Locations[i].Shot == currentShot ) return true;
			}

			return false;
		}

	}
}
