/*
 * Fades a scene asset out while the avatar is inside any child collider's bounds and back in when
 * it leaves, moving the material's _Cutoff between 0.1 and 1.0 at FadeSpeed per second. The asset
 * is switched off only once fully faded, and switched on as soon as fading in starts.
 */
using UnityEngine;

using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	public class PositionedAssetEnabler : MonoBehaviour, IApplicationComponentBehaviour<SceneManager> 
	{
		private float _cutoff = -1.0f;
		public float FadeSpeed = 1.0f;
		Collider[] _colliders;

		private SceneManager _sceneMgr;

        public SceneObjectIdentifier target;

		public void Awake() 
		{
			_colliders = GetComponentsInChildren<Collider>();
		}

		public void SetComponent (SceneManager component)
		{
			_sceneMgr = component;
		}

		// Update is called once per frame
		public void Update()
		{
			if( _sceneMgr == null ) 
				return;

			if( target == null )
				return;

			// An out-of-range value, such as the initial -1, snaps to the end matching the
			// target's current state.
			if( _cutoff < 0.1f || _cutoff > 1.0f )
				_cutoff = (target.IsEnabled) ? (0.1f) : (1.0f);

			SceneCharacter avatar = _sceneMgr.GetAvatarCharacter();
			if( avatar == null )
				return;

			Vector3 pos = avatar.GameObject.transform.position;

			bool isInsideMapCube = false;
			foreach( Collider c in _colliders ) {
				if( c.bounds.Contains(pos) ) {
					isInsideMapCube = true;
					break;
				}
			}

			SetEnabled( ! isInsideMapCube );
		}

		private void SetEnabled(bool value) 
		{
			// Nothing to do when the state already matches and the cutoff rests at an end; with
			// FadeSpeed 1 a full fade takes 0.9 seconds.
			if(target.IsEnabled == value && (_cutoff == 0.1f || _cutoff == 1.0f))
				return;

			if(value) {
				target.EnableAsset();
				_cutoff -= Time.deltaTime * FadeSpeed;
				if(_cutoff < 0.1f)
					_cutoff = 0.1f;
			}

			if(!value) {
                _cutoff += Time.deltaTime * FadeSpeed;
				if(_cutoff >= 1.0f) {
					_cutoff = 1.0f;
					target.DisableAsset(false);
				}
			}

			target.renderer.material.SetFloat("_Cutoff", _cutoff);
		}
	}
}
