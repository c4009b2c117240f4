/*
 * Wraps one shot camera: the ShotIdentifier and its Camera are captured at construction, Activate
 * and Deactivate switch the camera and its audio listener together, and PlayAnimation runs the
 * shot's camera animation as a coroutine that reports Success or Failed through the callback.
 */
using System.Collections;
using System.Linq;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.Overrides;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.SceneObjects
{
    /// <summary>
    /// A shot of the scene: the camera marked by a ShotIdentifier.
    /// </summary>
    public class SceneCamera
    {
        private ShotIdentifier _identifier;
        private Camera _camera;

        public SceneCamera(ShotIdentifier identifier)
        {
            _identifier = identifier;
            // May be null when the object has no Camera; Activate and Deactivate then do nothing.
            _camera = identifier.GetComponent<Camera>();
        }

        public ShotIdentifier Identifier
        {
            get { return _identifier; }
        }

        public GameObject GameObject
        {
            get { return _identifier.gameObject; }
        }

        public Camera Camera
        {
            get { return _camera; }
        }

        public string ShotName
        {
            get { return _identifier.shotName; }
        }

        public int CullingMask
        {
            get { return _camera.cullingMask; }
            set { _camera.cullingMask = value; }
        }

        /// <summary>
        /// Enables the shot's camera, letterboxed to the given aspect ratio.
        /// </summary>
        public void Activate(string aspectRatio)
        {
            if (_camera == null)
                return;

            float borderWidth = Config.GetBorderWidth(aspectRatio);
            float borderHeight = Config.GetBorderHeight(aspectRatio);
            // The rect is in viewport fractions with equal borders on opposite sides: border width
            // 0.1 and height 0 give x 0.1, y 0, width 0.8, height 1.
            _camera.rect = new Rect(borderWidth, borderHeight, 1f - 2f * borderWidth, 1f - 2f * borderHeight);
            SetEnabled(true);
        }

        public void Deactivate()
        {
            if (_camera != null)
                SetEnabled(false);
        }

        private void SetEnabled(bool enabled)
        {
            _camera.enabled = enabled;
            // The AudioListener, if the camera's object has one, is switched along with the
            // camera.
            AudioListener listener = _camera.GetComponent<AudioListener>();
            if (listener != null)
                listener.enabled = enabled;
        }

        /// <summary>
        /// Returns the override of type T provided by the shot, or null.
        /// </summary>
        public T GetOverride<T>() where T : class
        {
            // The first MonoBehaviour on the shot or its children implementing
            // IOverrideProvider<T>, in Unity's component order, wins.
            IOverrideProvider<T> provider = GameObject.GetComponentsInChildren<MonoBehaviour>().OfType<IOverrideProvider<T>>().FirstOrDefault();
            return provider != null ? provider.GetOverride() : null;
        }

        /// <summary>
        /// Plays a camera animation of the shot; a rewound animation leaves the camera at its start.
        /// </summary>
        public IEnumerator PlayAnimation(string name, bool rewind, ApplicationActionCompleteCallback onComplete)
        {
            UnityEngine.Animation anim = _identifier.animation;
            // A missing Animation, or a name it does not hold, reports Failed at once and ends the
            // coroutine.
            if (anim == null || anim[name] == null)
            {
                Debug.LogWarning(string.Format("The Shot '{0}' has no animation '{1}'", ShotName, name));
                if (onComplete != null) onComplete(ApplicationActionResult.Failed);
                yield break;
            }

            anim.Play(name);
            // Waits one frame at a time until Unity no longer reports the clip playing; only then
            // is the result reported.
            while (anim.IsPlaying(name))
                yield return null;

            if (rewind)
                anim.gameObject.SampleAnimation(anim[name].clip, 0f);

            if (onComplete != null) onComplete(ApplicationActionResult.Success);
        }

        public IEnumerator PlayDefaultAnimation(ApplicationActionCompleteCallback onComplete)
        {
            AnimationClip clip = _identifier.GetDefaultAnimation(_identifier.animation);
            if (clip == null)
            {
                Debug.LogWarning(string.Format("The Shot '{0}' has no default animation", ShotName));
                if (onComplete != null) onComplete(ApplicationActionResult.Failed);
                yield break;
            }

            IEnumerator e = PlayAnimation(clip.name, false, onComplete);
            // Runs PlayAnimation inline and passes on every value it yields, so the caller waits
            // the same frames; the callback is handed through and called by PlayAnimation.
            while (e.MoveNext())
                yield return e.Current;
        }
    }
}
