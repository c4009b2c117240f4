/*
 * Switches a scene asset on and off as a unit. On first use it copies every collider in its
 * hierarchy onto tagged child objects. Enabling then moves those copies to the picking layer and
 * turns on renderers, lights, particles, audio and similar parts, while disabling reverses this.
 * An identifier with a master mirrors the master's state through its AssetEnabled and
 * AssetDisabled events. Subtrees owned by another identifier are left alone, and sub-objects that
 * the attached scene object reports as disabled stay hidden.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Identifiers
{
	
	[AddComponentMenu("GalsaNia/Identifier/SceneObject Identifier")]
	public class SceneObjectIdentifier : MonoBehaviour
	{
		public delegate void AssetHandler( string assetId );
		
		#region Member Variables

		public bool pickable = true;
		public bool defaultDisabled = false;

		public float PickingRange = 0;
		public float PickingAngle = 0;

		public GalsaNia.Game.Core.Util.EventUtil<AssetHandler> AssetEnabled = new GalsaNia.Game.Core.Util.EventUtil<AssetHandler>();
		public GalsaNia.Game.Core.Util.EventUtil<AssetHandler> AssetDisabled = new GalsaNia.Game.Core.Util.EventUtil<AssetHandler>();
		private SceneObjects.SceneObjectBase _obj;
		private bool _isEnabled = true;
		private bool _collidersCreated = false;
		
		#endregion

		#region Public Variables

		public string AssetId;
		public List<string> PositionIds;
		public List<string> AlternativeAssetIds;

		/// <summary>
		/// When set, this object follows the master's enabled state instead of its own
		/// defaultDisabled flag.
		/// </summary>
		public SceneObjectIdentifier master;
	
		public bool IsEnabled {
			get {
				return _isEnabled;
			}
		}

		#endregion

		#region Unity Methods
		
		void Awake ()
		{
			// Subscribes to the master and, if the states already differ, matches it immediately.
			if (master != null) 
			{
				master.AssetDisabled += OnMasterDisabled;
				master.AssetEnabled += OnMasterEnabled;

				if (master.IsEnabled && !IsEnabled)
					EnableAsset ();
				if( !master.IsEnabled && IsEnabled )
					DisableAsset (false);

			} else if( defaultDisabled )
			{
				DisableAsset( false );
			}
		}
		
		#endregion
		
		internal void SetSceneObject (Game.SceneObjects.SceneObjectBase sceneObjectBase)
		{
			_obj = sceneObjectBase;
		}
		
		void OnMasterDisabled (string assetId)
		{
			DisableAsset (false);
		}
		
		void OnMasterEnabled (string assetId)
		{
			EnableAsset ();
		}

		/// <summary>
		/// Revert the disable.
		/// </summary>
		public void EnableAsset ()
		{
			// Colliders must exist before the layer change, since SetLayer only touches the tagged
			// copies.
			EnsureColliders ();

			// A non-pickable asset's copies are not moved to the picking layer when enabled.
			if (pickable)
			{
				int layer = LayerMask.NameToLayer ("Asset Picking");
				SetLayer (gameObject, layer);
			}
			
			SetVisualComponents (gameObject, true);

			// Listeners run before _isEnabled changes, so reading IsEnabled inside a handler gives
			// the previous state.
			AssetEnabled.Invoke (AssetId);
			_isEnabled = true;
		}

		public void DisableAsset (bool ignoreSfx=false)
		{
			EnsureColliders ();

			SetLayer (gameObject, LayerMask.NameToLayer ("Default"));
			SetVisualComponents (gameObject, false, ignoreSfx);

			AssetDisabled.Invoke (AssetId);
			_isEnabled = false;
		}
		
		// create colliders, then disable them
		void EnsureColliders ()
		{
			if (!_collidersCreated)
			{
				CopyColliders (gameObject);
				_collidersCreated = true;
			}
		}
	
		/// <summary>
		/// Sets the layer value for all asset colliders in the hierarchy.
		/// </summary>
		void SetLayer (GameObject go, int value)
		{
			if (go.CompareTag ("AssetCollider"))
				go.layer = value;

			foreach (Transform t in go.transform) 
				SetLayer (t.gameObject, value);
		}
		
		void SetVisualComponents (GameObject go, bool status, bool ignoreSfx=false)
		{
			// Stops at a child with its own identifier so nested assets keep control of their own
			// subtree.
			var identifier = go.GetComponent<SceneObjectIdentifier> ();
			if (identifier != null && identifier != this) {
				return;
			}

			var subIdentifier = go.GetComponent<SubObjectIdentifier>();
			if ( subIdentifier != null && _obj != null )
			{
				// A forced false is passed on in the recursive calls, so the sub-object's whole
				// subtree stays off.
				if ( !_obj.IsSubObjectEnabled( subIdentifier.identifier, subIdentifier.defaultEnabled ) )
					status = false;
			}

			if (go.renderer != null)
				go.renderer.enabled = status;
			if (go.light != null)
				go.light.enabled = status;
			if (go.particleEmitter != null)
				go.particleEmitter.enabled = status;
			if (go.particleSystem != null)
				go.particleSystem.enableEmission = status;
			
			foreach (MonoBehaviour comp in go.GetComponents<MonoBehaviour>())
			{
				// Custom components opt in through ISetStatusBySceneObject.
				ISetStatusBySceneObject intf = comp as ISetStatusBySceneObject;
				if( intf == null ) continue;
				intf.SetStatus( status );
			}
			
			var navObstacle = go.GetComponent<NavMeshObstacle> ();
			if (navObstacle != null)
				navObstacle.enabled = status;
			
			var projector = go.GetComponent<Projector> ();
			if (projector != null)
				projector.enabled = status;
			
			// With ignoreSfx set, audio components keep their current state.
			if( !ignoreSfx )
			{
				if (go.audio != null)
					go.audio.enabled = status;
			}
			
			foreach (Transform t in go.transform) 
				SetVisualComponents (t.gameObject, status, ignoreSfx);
		}
		
		void CopyColliders (GameObject current)
		{
			if (current.collider != null)
			{
				// Objects with a CharacterController keep their collider, and their children are
				// not visited.
				if( current.GetComponent<CharacterController>() != null )
					return;
				
				// Copy the collider to another Object
				GameObject colliderGo = new GameObject ();
				colliderGo.transform.parent = current.transform;
				colliderGo.transform.localPosition = Vector3.zero;
				colliderGo.transform.localRotation = Quaternion.identity;
				colliderGo.transform.localScale = Vector3.one;
				colliderGo.name = "## COLLIDER ##";
				colliderGo.tag = "AssetCollider";
				
				CopyCollider (current, colliderGo);
				
				// Disable it for now
				current.collider.enabled = false;
			}
			
			foreach (Transform t in current.transform) 
			{
				// Skips copies already made so they are not copied again.
				if (!t.CompareTag ("AssetCollider"))
					CopyColliders (t.gameObject);
			}
		}
		
		/// <summary>
		/// Each supported collider type present on the source gets a matching component on the
		/// target, with its shape and trigger flag.
		/// </summary>
		void CopyCollider (GameObject from, GameObject to)
		{
			if (from.GetComponent<BoxCollider> () != null)
			{
				var collider = from.GetComponent<BoxCollider> ();
				var newCol = to.AddComponent<BoxCollider> ();
				newCol.center = collider.center;
				newCol.extents = collider.extents;
				newCol.size = collider.size;
				newCol.isTrigger = collider.isTrigger;
			}
			
			if (from.GetComponent<SphereCollider> () != null)
			{
				var collider = from.GetComponent<SphereCollider> ();
				var newCol = to.AddComponent<SphereCollider> ();
				newCol.center = collider.center;
				newCol.radius = collider.radius;
				newCol.isTrigger = collider.isTrigger;
			}
			
			if (from.GetComponent<CapsuleCollider> () != null)
			{
				var collider = from.GetComponent<CapsuleCollider> ();
				var newCol = to.AddComponent<CapsuleCollider> ();			
				newCol.center = collider.center;
				newCol.direction = collider.direction;
				newCol.height = collider.height;
				newCol.radius = collider.radius;
				newCol.isTrigger = collider.isTrigger;
			}
			
			if (from.GetComponent<MeshCollider> () != null)
			{
				var collider = from.GetComponent<MeshCollider> ();
				var newCol = to.AddComponent<MeshCollider> ();
				newCol.convex = collider.convex;
				newCol.sharedMesh = collider.sharedMesh;
				newCol.smoothSphereCollisions = collider.smoothSphereCollisions;
				newCol.isTrigger = collider.isTrigger;
			}
		}

		public bool HasPositionId(string positionId)
		{
			// A missing list means no positions.
			if(PositionIds == null) return false;
			return PositionIds.Exists(pos => pos == positionId);
		}
	}
}
