/*
 * Picks scene items by casting a ray from the current camera through the cursor against the asset
 * and movement picking layers. When enabled, each Update stores the nearest hit that identifies a
 * pickable ItemAsset as the context's mouse-over item. GetPosition returns the world point of the
 * closest hit, for use as a movement target.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.PickingProvider
{
	public class ClassicPickingProvider : AbstractPickingProvider
	{
		private bool _enabled;
		private int hitLayer;
		private float hitDistance;


		public ClassicPickingProvider( Picking parent, bool enabled ) : base(parent, enabled)
		{
			// One mask bit per picking layer, shared by item picking and GetPosition; the ray
			// length is unlimited.
			hitLayer = 1 << LayerMask.NameToLayer( "Asset Picking" );
			hitLayer |= 1 << LayerMask.NameToLayer( "Movement Picking" );
			hitDistance = float.PositiveInfinity;

			_enabled = enabled;
		}

		public override void Enable()
		{
			_enabled = true;
		}

		public override void Disable()
		{
			_enabled = false;
			// Clears the hover item so it does not stay set while picking is off.
			if ( Parent.Context != null ) Parent.Context.MouseOverItem = null;
		}


		public override void Update()
		{
			if ( !_enabled ) return;

			if ( Parent.Application.GameContext == null ) return;

			if ( !Parent.Application.InputManager.CursorPosition.HasValue ) return;

			if ( !Parent.Application.InputManager.CursorPosition.HasValue ) return;

			// While the cursor lies over a debug view clipping area, picking is skipped and the
			// hover item keeps its last value.
			if ( Parent.Application.DebugView != null && Parent.Application.DebugView.IsClipping( Parent.Application.InputManager.CursorPosition.Value ) ) return;

			Parent.Application.GameContext.MouseOverItem = GetMouseOverItem();
		}



		private ItemAsset GetMouseOverItem()
		{
			SceneCamera shot = Parent.Application.CameraManager.CurrentCamera;
			if ( shot == null ) return null;
			if ( !Parent.Application.InputManager.CursorPosition.HasValue ) return null;

			ItemAsset result = null;
			float distance = float.MaxValue;

			int hitLayer = 1 << LayerMask.NameToLayer( "Asset Picking" );
			Ray ray = shot.Camera.ScreenPointToRay( (Vector3) Parent.Application.InputManager.CursorPosition.Value );
			// RaycastAll returns hits in no set order, so the smallest distance is kept; objects
			// without an identifier, non-item assets and unpickable items are skipped, and no hit
			// yields null.
			foreach ( var hit in Physics.RaycastAll( ray, hitDistance, this.hitLayer ) )
			{
				var identifier = Parent.Application.FindComponent<SceneObjectIdentifier>( hit.collider.gameObject );
				if ( identifier == null ) continue;

				var asset = PoolManager.Instance.GetAssetById( identifier.AssetId ) as ItemAsset;
				if ( asset == null ) continue;

				if ( !IsPickableSceneAsset(asset, Parent.Context.HandItem) ) continue;

				if ( hit.distance < distance )
				{
					distance = hit.distance;
					result = asset;
				}
			}

			return result;
		}


		public override Vector3? GetPosition()
		{
			SceneCamera shot = Parent.Application.CameraManager.CurrentCamera;
			if ( shot == null || !Parent.Application.InputManager.CursorPosition.HasValue ) return null;

			var hitLayer = 1 << LayerMask.NameToLayer( "Asset Picking" ) | 1 << LayerMask.NameToLayer( "Movement Picking" );
			var ray = shot.Camera.ScreenPointToRay( (Vector3) Parent.Application.InputManager.CursorPosition.Value );

			RaycastHit hit;
			// Physics.Raycast reports the closest hit, on either layer.
			if ( Physics.Raycast( ray, out hit, hitDistance, this.hitLayer ) )
			{
				return hit.point;
			}

			return null;
		}

		/// <summary>
		/// Walks up the transform hierarchy and returns the first SceneObjectIdentifier found, or
		/// null past the root.
		/// </summary>
		private SceneObjectIdentifier FindAssetIdentifier( GameObject go )
		{
			var identifier = go.GetComponent<SceneObjectIdentifier>();
			if ( identifier != null ) return identifier;

			if ( go.transform.parent != null ) return FindAssetIdentifier( go.transform.parent.gameObject );

			return null;
		}



	}
}
