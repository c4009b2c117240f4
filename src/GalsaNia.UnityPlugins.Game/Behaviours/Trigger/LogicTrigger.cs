/*
 * Turns collider enter and exit events on this object into named events sent to an asset's logic.
 * They are sent only when the collider belongs to the avatar character's scene object. The logic
 * is looked up in the asset pool when the InputManager arrives, and the SceneManager is supplied
 * separately. Until the input manager, the scene manager and the logic all exist, every collision
 * is ignored. An empty event name sends nothing.
 */
using System;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Assets;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Trigger
{
    public class LogicTrigger : MonoBehaviour
        ,IApplicationComponentBehaviour<InputManager>
        ,IApplicationComponentBehaviour<SceneManager>
    {
        public string assetId;
        public string enterEvent;
        public string exitEvent;

        /// <summary>
        /// Should only be true if player should be in control  
        /// while trigger is in effect.
        /// </summary>
        public bool controllerOnly = false;

        private AssetLogic _logic;
        private InputManager _inputMgr;
        private SceneManager _sceneMgr;
        
        /// <see cref="IApplicationComponentBehaviour" />
        public void SetComponent(InputManager component)
        {
            _inputMgr = component;
            // If no asset matches assetId, _logic stays null and MayTrigger rejects every
            // collision.
            Asset asset = PoolManager.Instance.GetAssetById(assetId);
            if (asset != null) _logic = asset.GetLogic();
        }

        /// <see cref="IApplicationComponentBehaviour" />
        public void SetComponent(SceneManager component)
        {
            _sceneMgr = component;
        }
        
        public void OnTriggerEnter(Collider other)
        {
            if (MayTrigger(other) == false)
            {
                return;
            }

            if (!String.IsNullOrEmpty(enterEvent))
            {
                Debug.Log("Logic trigger enter: " + assetId + " -> " + enterEvent);
                _logic.Send(enterEvent, null);
            }
        }

        public void OnTriggerExit(Collider other)
        {
            if (MayTrigger(other) == false)
            {
                return;
            }

            if (!String.IsNullOrEmpty(exitEvent))
            {
                Debug.Log("Logic trigger exit: " + assetId + " -> " + exitEvent);
                _logic.Send(exitEvent, null);
            }
        }

        /// <summary>
        /// Checks are cheap null and state tests first, then the transform walk and the avatar
        /// comparison.
        /// </summary>
        private bool MayTrigger(Collider other)
        {
            if (_inputMgr == null) return false;
            if (_logic == null) return false;
            // Passes when controllerOnly is false, or when the input manager reports controller
            // mode.
            if (!(_inputMgr.IsController() || !controllerOnly)) return false;
            if (_inputMgr.Control.MayInteract() == false) return false;
            if (_sceneMgr == null) return false;

            // Find the sob (assumes triggers are always trigger volumes on sobs)
            SceneObjectIdentifier sobId = FindSob(other.gameObject);
            if (sobId == null) return false;

            // Only the avatar character's own identifier counts, so any other scene object
            // entering the volume is ignored.
            if (sobId != _sceneMgr.GetAvatarCharacter().Identifier) return false;

            return true;
        }

        /// <summary>
        /// Walks up the transform parents until one has a SceneObjectIdentifier, and returns null
        /// at the root. For example, a collider on a child "Hand" under "Hero" yields Hero's
        /// identifier.
        /// </summary>
        private SceneObjectIdentifier FindSob(GameObject go)
        {
            if (go.GetComponent<SceneObjectIdentifier>() != null)
                return go.GetComponent<SceneObjectIdentifier>();
            else if (go.transform.parent == null)
                return null;
            else
                return FindSob(go.transform.parent.gameObject);
        }
    }
}
