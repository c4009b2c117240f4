/*
 * Common base for scene objects, binding a SceneObjectIdentifier's GameObject to the SceneManager,
 * a PersistenceState and an animation provider. The constructor registers the object with its
 * identifier and hooks the provider's visual-state event to the subclass's OnVisualStateChanged.
 * InitState later supplies persistence, passes it to IPersistenceBehaviour components and restores
 * a saved attachment. Visual-state and animation requests go to the provider, or report Failed
 * when there is none. Tagged children (FocusTarget, HotspotPosition, MoveTarget, AttachmentSource)
 * supply positions, mostly falling back to the root object, and Destroy clears every reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;

namespace GalsaNia.UnityPlugins.Game.SceneObjects
{
    using GalsaNia.Game.Core.Game;
    /// <summary>
    /// abstract superclass for a SceneObject
    /// </summary>
    public abstract class SceneObjectBase
    {
        //construct via manager
        protected SceneManager _manager = null;
        protected SceneObjectIdentifier _identifier = null;

        // persistence ref
        protected PersistenceState _persistence = null;
        
        public SceneObjectBase(SceneManager manager, SceneObjectIdentifier identifier)
        {
            _manager = manager;
            _identifier = identifier;

            // Both fields take the result of the same GetComponent lookup, so they refer to one
            // provider component. This only works because _identifier was assigned above, since
            // the GameObject property reads it.
            _visualStateProvider = (GameObject.GetComponent(typeof(AbstractAnimationProvider)) as AbstractAnimationProvider);
            _animationProvider = (GameObject.GetComponent(typeof(AbstractAnimationProvider)) as AbstractAnimationProvider);

            identifier.SetSceneObject(this);

            // The handler is the subclass override, registered from the base constructor before
            // the subclass constructor body runs.
            if (_visualStateProvider != null)
                _visualStateProvider.RegisterVisualStateChangedEvent(OnVisualStateChanged);
        }

        // gameobject reference
        public GameObject GameObject
        {
            get
            {
                // Returns null once Destroy has cleared _identifier.
                if (_identifier == null)
                    return null;

                return _identifier.gameObject;
            }
        }
        
        protected AbstractAnimationProvider _visualStateProvider;
        protected AbstractAnimationProvider _animationProvider;

        private GameObject _attachmentSource;
        public GameObject AttachmentSource
        {
            get {
                // The lookup goes through the tag cache, so only the first access searches the
                // hierarchy. With no AttachmentSource child, the root GameObject is used.
                _attachmentSource = GetFirstObjectWithTag("AttachmentSource");

                if (_attachmentSource == null)
                    _attachmentSource = GameObject;

                return _attachmentSource;
            }
        }

        public SceneObjectIdentifier Identifier { 
            get { return _identifier; } 
        }

        public PersistenceState Persistence {
            get { return _persistence; }
        }

        /// <summary>
        /// Prepare Object State
        /// </summary>
        internal virtual void InitState(string currentSceneId, PersistenceState persistence)
        {
            // Stored before AttachTo runs, because AttachTo writes the target back into
            // _persistence.
            _persistence = persistence;

            // tell components that we might have a persistence
            foreach (var bh in GameObject.GetComponents<MonoBehaviour>().OfType<IPersistenceBehaviour>())
                bh.SetPersistence(persistence);

            // reattach to target
            if (persistence.HasData("attachment"))
                AttachTo(persistence.GetData<string>("attachment", "targetId"));
        }
        /// <summary>
        /// After this, GameObject returns null, so the focus, hotspot and move lookups return null
        /// or Vector3.zero before touching the cleared tag cache.
        /// </summary>
        internal virtual void Destroy()
        {
            _manager = null;
            _identifier = null;
            _visualStateProvider = null;
            _animationProvider = null;

            _persistence = null;
            _tagCache = null;
            _currentAttachment = null;
            _attachmentSource = null;
        }

        /// <summary>
        /// Enables the SceneAsset
        /// </summary>
        public virtual void EnableAsset()
        {
            if (_identifier != null)
                _identifier.EnableAsset();
        }

        /// <summary>
        /// Disables the SceneAsset
        /// </summary>
        public virtual void DisableAsset(bool ignoreSfx = false)
        {
            if (_identifier != null)
                _identifier.DisableAsset(ignoreSfx);
        }

        /// <summary>
        /// Helper functions to search Childs
        /// </summary>
        public GameObject GetChild(string name, string tag = "")
        {
            // An empty tag matches any tag. The search is depth-first, includes the root and
            // returns the first match in child order. Unlike the tag lookups, it also descends
            // into nested scene objects.
            return GetChild(GameObject, name, tag);
        }
        private GameObject GetChild(GameObject go, string name, string tag)
        {
            if (go.name == name && (string.IsNullOrEmpty(tag) || go.CompareTag(tag)))
            {
                return go;
            }
            else
            {
                foreach (Transform t in go.transform)
                {
                    GameObject result = GetChild(t.gameObject, name, tag);
                    if (result != null)
                        return result;
                }

                return null;
            }
        }

        public GameObject[] GetChildrenWithTag(string tag)
        {
            // Collects every tagged object in the whole subtree, root included, in depth-first
            // order. An empty array means none was found.
            List<GameObject> result = new List<GameObject>();
            GetChildrenWithTag(GameObject, tag, result);
            return result.ToArray();
        }

        // tag cache
        protected Dictionary<string, GameObject> _tagCache = new Dictionary<string, GameObject>();
        /// <summary>
        /// Results are cached per tag, including null, so a tag that was not found stays null
        /// without searching again. The ContainsKey check keeps Add from throwing on a repeated
        /// tag.
        /// </summary>
        public GameObject GetFirstObjectWithTag(string tag)
        {
            if (GameObject == null)
                return null;

            if (_tagCache.ContainsKey(tag))
                return _tagCache[tag];

            GameObject result = GetFirstChildWithTag(GameObject, tag);
            _tagCache.Add(tag, result);
            return result;
        }

        /// <summary>
        /// Checks the object itself first, then its children depth-first. Any child carrying its
        /// own SceneObjectIdentifier is skipped together with its subtree, so tags inside nested
        /// scene objects are not picked up. The root is still checked even though it carries an
        /// identifier.
        /// </summary>
        private GameObject GetFirstChildWithTag(GameObject obj, string tag)
        {
            if (obj.CompareTag(tag))
                return obj;

            foreach (Transform t in obj.transform)
            {
                // skip scene objects
                if (t.GetComponent<SceneObjectIdentifier>() != null)
                    continue;

                GameObject result = GetFirstChildWithTag(t.gameObject, tag);
                if (result != null)
                    return result;
            }

            return null;
        }

        private void GetChildrenWithTag(GameObject obj, string tag, List<GameObject> result)
        {
            if (obj.CompareTag(tag))
                result.Add(obj);

            foreach (Transform t in obj.transform)
                GetChildrenWithTag(t.gameObject, tag, result);
        }

        /// <summary>
        /// Searches the whole scene for tagged objects, not just this object's children, and
        /// returns the component from the first object that has T. With several tagged objects, the
        /// winner depends on the order FindGameObjectsWithTag returns.
        /// </summary>
        public T GetComponentWithTag<T>(string tag) where T:Component
        {
            foreach (GameObject go in GameObject.FindGameObjectsWithTag(tag))
            {
                Component comp = go.GetComponent(typeof(T));
                if (comp != null)
                    return comp as T;
            }

            return null;
        }

        /// <summary>
        /// Visual State & Animation handling
        /// </summary>
        /// <param name="state"></param>
        public virtual void SetVisualState(string state, bool force = false, ApplicationActionCompleteCallback onComplete = null)
        {
            // Without a provider the request fails: a given callback receives Failed and a warning
            // is logged, and with no callback nothing happens. PlayAnimation follows the same
            // pattern.
            if (_visualStateProvider != null)
            {
                _visualStateProvider.SetVisualState(state, force, onComplete);
            }
            else
            {
                if(onComplete != null) 
                {
                    onComplete(ApplicationActionResult.Failed);
                    Debug.LogWarning("VisualState provider for Asset " + _identifier.AssetId + " not found!");
                }
            }
        }

        public virtual void PlayAnimation(string animationName, bool force, ApplicationActionCompleteCallback onComplete)
        {
            if (_animationProvider != null)
                _animationProvider.PlayAnimation(animationName, force, onComplete);
            else {
                if(onComplete != null) {
                    onComplete(ApplicationActionResult.Failed);
                    Debug.LogWarning("Animation provider for Asset " + _identifier.AssetId + " not found!");
                }
            }
        }

        public virtual bool CanPlayAnimation(string animationName)
        {
            if (_animationProvider != null)
                return _animationProvider.CanPlayAnimation(animationName);

            // allow playing if no provider found
            return true;
        }

        /// <summary>
        /// Does nothing when no provider exists.
        /// </summary>
        public virtual void PrepareAnimation(string animationName, bool playTransitionAnimations = true)
        {
            if (_animationProvider != null)
                _animationProvider.PrepareAnimation(animationName, playTransitionAnimations);
        }

        /// <summary>
        /// Sub Object Management
        /// </summary>
        public void EnableSubObject(string objectId)
        {
            // Enabling and disabling both call EnableAsset again on an already enabled asset so
            // the new flag takes effect. A disabled asset is not touched.
            if (_persistence != null)
                _persistence.SetData("subObjects", objectId, true);

            // force updates
            if (_identifier.IsEnabled)
               _identifier.EnableAsset();
        }

        public void DisableSubObject(string objectId)
        {
            if (_persistence != null)
                _persistence.SetData("subObjects", objectId, false);

            // force updates
            if (_identifier.IsEnabled)
                _identifier.EnableAsset();
        }

        /// <summary>
        /// Without persistence the result is false even when defaultState is true. With
        /// persistence, the saved flag or defaultState is returned.
        /// </summary>
        internal bool IsSubObjectEnabled(string objectId, bool defaultState = false)
        {
            if (_persistence != null)
                return _persistence.GetData("subObjects", objectId, defaultState);

            return false;
        }

        /// <summary>
        /// Attachments
        /// </summary>
        public void AttachTo(string targetId, float delay = 0, ApplicationActionCompleteCallback onComplete = null)
        {
            // The target id is saved before the lookup, so it is persisted even when no target is
            // found.
            if (_persistence != null)
                _persistence.SetData("attachment", "targetId", targetId);

            // detach from current
            Detach();

            // Detach has already released any previous target, so this object holds at most one
            // attachment through this class.
            AttachmentTargetIdentifier target = _manager.GetAttachmentTarget(targetId);
            if (target != null)
            {
                _currentAttachment = target;
                _currentAttachment.Attach(this, delay, onComplete);
            }
            else
            {
                Debug.LogWarning("[Attachment] unable to find attachment target '"+targetId+"' for Asset '"+Identifier.AssetId+"'");

                if(onComplete != null)
                    onComplete(ApplicationActionResult.Failed);
            }
        }

        private AttachmentTargetIdentifier _currentAttachment;
        /// <summary>
        /// Calling it with no current attachment does nothing.
        /// </summary>
        public void Detach()
        {
            if (_currentAttachment != null)
            {
                _currentAttachment.Detach(this);
                _currentAttachment = null;
            }
        }

        /// <summary>
        /// Returns the transform for the focus point
        /// </summary>
        public Transform GetFocusTransform()
        {
            // Prefers a cached FocusTarget child, then the root transform. Returns null only when
            // there is no GameObject.
            GameObject focusTag = GetFirstObjectWithTag("FocusTarget");
            if (focusTag != null)
                return focusTag.transform;

            if (GameObject != null)
                return GameObject.transform;

            return null;
        }

        /// <summary>
        /// Returns the position of the focus point
        /// </summary>
        public Vector3 GetFocusPosition()
        {
            // Uses the focus transform's position whenever one exists.
            Transform focusTransform = GetFocusTransform();
            if (focusTransform != null)
                return focusTransform.position;

            if (GameObject != null)
            {
                Collider col = GameObject.GetComponentInChildren<Collider>();
                if (col != null)
                    return col.bounds.center;
                else
                    return GameObject.transform.position;
            }

            return Vector3.zero;
        }

        /// <summary>
        /// Returns the transform for the hotspot position
        /// </summary>
        public Transform GetHotspotTransform()
        {
            // Unlike focus and move, there is no root fallback here; GetHotspotPosition falls back
            // to the focus position instead.
            GameObject hotspotTag = GetFirstObjectWithTag("HotspotPosition");
            if (hotspotTag != null)
                return hotspotTag.transform;

            return null;
        }

        /// <summary>
        /// Returns the position of the hotspot
        /// </summary>
        public Vector3 GetHotspotPosition()
        {
            Transform hotspotTransform = GetHotspotTransform();
            if (hotspotTransform != null)
                return hotspotTransform.position;

            return GetFocusPosition();
        }

        public Vector3 Position
        {
            get { 
                // Root position, or Vector3.zero once the identifier is gone.
                if(GameObject != null)
                    return GameObject.transform.position;

                return Vector3.zero;
            }
        }

        /// <summary>
        /// Same fallback order as GetFocusTransform, but with the MoveTarget tag.
        /// </summary>
        public Transform GetMoveTransform()
        {
            GameObject moveTag = GetFirstObjectWithTag("MoveTarget");
            if (moveTag != null)
                return moveTag.transform;

            if (GameObject != null)
                return GameObject.transform;

            return null;
        }

        public Vector3 GetMovePosition()
        {
            // Repeats GetMoveTransform's lookup and returns its position, or Vector3.zero when no
            // GameObject exists.
            GameObject moveTag = GetFirstObjectWithTag("MoveTarget");

            if (moveTag != null)
                return moveTag.transform.position;
            else if (GameObject != null)
                return GameObject.transform.position;

            return Vector3.zero;
        }

        /// <summary>
        /// Called through the provider event registered in the constructor, with the provider and
        /// the new state name.
        /// </summary>
        protected abstract void OnVisualStateChanged(AbstractAnimationProvider provider, string newState);
    }
}
