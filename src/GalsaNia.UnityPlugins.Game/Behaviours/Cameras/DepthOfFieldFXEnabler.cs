/*
 * Switches the depth-of-field scatter effect between Params and default parameters as the camera
 * shot changes. The camera manager's ShotChanged event drives OnShotChanged. An empty
 * SupportedShots accepts every shot, otherwise only the listed shot names. The handler records the
 * result in _enabled and plays the matching parameters. If the effect manager is set after a shot
 * was accepted, SetComponent(EffectManager) plays Params then. OnDestroy plays default parameters
 * if enabled and unsubscribes from the camera manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras
{
	[AddComponentMenu("GalsaNia/Camera/DepthOfFieldEnabler")]
	public class DepthOfFieldFXEnabler : MonoBehaviour, IApplicationComponentBehaviour<EffectManager>, IApplicationComponentBehaviour<CameraManager>
    {
        public DepthOfFieldParameters Params;
        public List<string> SupportedShots; // whitelist, if this list is empty SupportedShots wont be used
		
		#region Private fields
		private EffectManager _fxMgr = null;
		private CameraManager _camMgr = null;
		private bool _enabled = false;
		#endregion

		#region IApplicationComponentBehaviour implementations

	    public void SetComponent(EffectManager fxMgr)
	    {
            _fxMgr = fxMgr;
            // Covers an effect manager that arrives after OnShotChanged already accepted the
            // current shot.
            if (_fxMgr != null && _enabled && _fxMgr.IsEffectSupported<DepthOfFieldScatter>())
            {

                _fxMgr.PlayEffectAnimation<DepthOfFieldScatter>(
                    Params, 0, null);
            }
	    }

		public void SetComponent(CameraManager camMgr)
		{
			_camMgr = camMgr;
			if (_camMgr != null)
                _camMgr.ShotChanged += OnShotChanged;
		}
		#endregion

		#region Unity callbacks
		private void OnDestroy()
		{
			if (_enabled && _fxMgr != null)
			{
                // Plays default parameters so the effect does not stay on Params after this
                // component is gone.
                _fxMgr.PlayEffectAnimation<DepthOfFieldScatter>(
                    new DepthOfFieldParameters(), 0, null);
			}
			
			if (_camMgr != null)
                _camMgr.ShotChanged -= OnShotChanged;
		}
		#endregion
		
		#region Callback handlers
		private void OnShotChanged(SceneCamera newShot)
		{
			_enabled = false; //deactivate first
		    if (SupportedShots.Count == 0 || SupportedShots.Contains(newShot.ShotName))
		    {
                // Without an effect manager the accepted shot is only recorded, and
                // SetComponent(EffectManager) plays it later.
                if (_fxMgr == null)

                    _enabled = true;

                else if (_fxMgr.IsEffectSupported<DepthOfFieldScatter>())
                {
                    _enabled = true;
#pragma warning disable 728
                    _fxMgr.PlayEffectAnimation<DepthOfFieldScatter>(Params, 0, null);
#pragma warning restore 728
                }
		    }
		    else
		    {
                // Rejected shots play default parameters instead of Params, and _enabled stays
                // false from the reset above.
                if (_fxMgr != null && _fxMgr.IsEffectSupported<DepthOfFieldScatter>())
                {
#pragma warning disable 728
                    _fxMgr.PlayEffectAnimation<DepthOfFieldScatter>(new DepthOfFieldParameters(), 0, null);
#pragma warning restore 728
                }
		    }
		}
		#endregion
	}
}
