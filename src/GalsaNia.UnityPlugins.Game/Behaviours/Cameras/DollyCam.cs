/*
 * Drives a camera rig along a recorded dolly track so it keeps a moving target in view. Awake
 * parses the binary TrackSource into a list of frames. Each Update chases a smoothed copy of the
 * target, finds the fractional track position whose frame viewing rays bracket it, and moves the
 * parent transform toward that position at a capped speed. While a FocusMod blend is active it
 * sets the parent's pose instead, and scene or shot changes flag a one-time snap. The SetComponent
 * calls subscribe to manager events that OnDestroy removes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using GalsaNia.UnityPlugins.Game.Util;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras
{
    /// <summary>
    /// Blends a transform from its current pose toward a zoomed and panned view of the host's track
    /// sample over a set duration, then either holds that view (Focus) or goes inactive (Unfocus).
    /// </summary>
    public class FocusMod
    {
        IFocusHost _host = null;

        Transform _transform = null;
        float _focusDuration = 0;
        float _focusTime = 0;
        Vector3 _startPos = Vector3.zero;
        Quaternion _startRot = Quaternion.identity;
        bool _active = false;
        float _zoom = 0;
        float _pan = 0;
        bool _endAfterDuration = false;

        public FocusMod(Transform trx, IFocusHost host)
        {
            _host = host;
            _transform = trx;
            // A negative duration with _active false means no blend has been requested yet;
            // DollyCam calls Progress only while Active is true.
            _focusDuration = -1;
        }

        /// <summary>
        /// Quintic smootherstep 6x^5 - 15x^4 + 10x^3 of the clamped fraction, with zero slope at
        /// both ends; a value halfway gives 0.5 and a quarter of the way gives about 0.10.
        /// </summary>
        private float SmoothStep(float min, float max, float value)
        {
            var x = Mathf.Clamp01((value - min) / (max - min));
            return x * x * x * (x * (6f * x - 15f) + 10f);
        }

        public void Focus(float zoom, float pan, float duration)
        {
            // The blend starts from wherever the transform is now, so a new Focus arriving
            // mid-blend continues from the current pose rather than jumping.
            _startPos = _transform.position;
            _startRot = _transform.rotation;
            _zoom = zoom;
            _pan = pan;
            _focusDuration = duration;
            _focusTime = 0;
            _endAfterDuration = false;
            _active = true;
        }

        public void Unfocus(float duration)
        {
            _startPos = _transform.position;
            _startRot = _transform.rotation;
            _zoom = 0;
            _pan = 0;
            _focusDuration = duration;
            _focusTime = 0;
            // Unlike Focus, the mod reports inactive once the duration elapses, handing the rig
            // back to normal track following.
            _endAfterDuration = true;
            _active = true;
        }

        public bool Progress(float dt)
        {
            // Get target on dolly cam track
            var target = _host.GetFocusTargetPosition(true);
            // The track sample is recomputed every call, so the held view keeps following the
            // smoothed target.
            var trackPos = _host.GetBestTrackPos(target);

            Vector3 pos;
            Quaternion rot;
            _host.SampleTrack(trackPos, out pos, out rot);

            var ahead = rot * Vector3.forward;
            // Zoom is the fraction of the way from the track point toward the target: 0 keeps the
            // track position, 0.5 moves halfway to the target.
            var offset = target - pos;

            // Apply zoom
            var zoomPos = pos + offset * _zoom;

            // Apply pan
            var lookatVector = -(target - zoomPos);
            // lookatVector points from the target to the camera because a track frame views along
            // its back axis (see GetTargetOnRay); pan 0 keeps the track rotation and 1 aims fully
            // at the target.
            var panRot = Quaternion.Slerp(rot, Quaternion.LookRotation(lookatVector, rot * Vector3.up), _pan);

            // Focus mod runs for specified time, then assumes state until new Focus or Unfocus comes in
            _focusTime += dt;
            // While time remains only part of the view is reached, eased from the start pose, so
            // at half the duration the pose is halfway. A zero duration skips this branch and
            // applies the view at once, which also keeps SmoothStep from dividing by zero.
            if (_focusTime < _focusDuration)
            {
                var smooth = SmoothStep(0, _focusDuration, _focusTime);
                zoomPos = Vector3.Lerp(_startPos, zoomPos, smooth);
                panRot = Quaternion.Slerp(_startRot, panRot, smooth);
                _active = true;
            }
            else
            {
                // After the duration Focus keeps the mod active, holding the view each frame,
                // while Unfocus makes it inactive.
                _active = !_endAfterDuration;
            }

            // DollyCam passes its parent as this transform, the same rig that SetTweenFrame moves.
            _transform.rotation = panRot;
            _transform.position = zoomPos;

            return _active;
        }

        public bool Active
        {
            get { return _active; }
        }
    }

	/// <summary>
	/// The camera sits on a child of the rig and all track motion is written to transform.parent,
	/// so the component needs a parent.
	/// </summary>
	[AddComponentMenu("GalsaNia/Camera/Dolly Cam")]
    [RequireComponent(typeof(Camera))]
	public class DollyCam : MonoBehaviour, 
                            IFocusHost,
                            IApplicationComponentBehaviour<CameraManager>, 
                            IApplicationComponentBehaviour<SceneManager>,
							IApplicationComponentBehaviour<InputManager>
	{
        CameraManager _cameraManager = null;
        SceneManager _sceneManager = null;
        InputManager _inputManager = null;

        #region Debug

        /// <summary>
        /// When a flag is set, Update creates a primitive on first use and moves it each frame to
        /// the raw target (capsule) or the smoothed target (sphere).
        /// </summary>
        public bool DEBUG_TargetGizmo = false;
        public Transform _targetGizmo = null;
        public bool DEBUG_SmoothTargetGizmo = false;
        public Transform _smoothTargetGizmo = null;

        #endregion

        /// <summary>
        /// Read in Awake as an Int16 name length, that many ASCII chars, an Int16 frame count, then
        /// six floats per frame: position, then Euler angles.
        /// </summary>
        public TextAsset TrackSource = null;
        /// <summary>
        /// An index inside the frame range pins the rig to that raw frame and suspends all tracking
        /// in Update.
        /// </summary>
        public int DEBUG_Frame = -1;

        /// <summary>
        /// One recorded pose of the rig; _frames holds them in track order with near-duplicates
        /// dropped.
        /// </summary>
        class Frame
        {
            public Quaternion Rotation = default(Quaternion);
            public Vector3 Position = Vector3.zero;
        }

        List<Frame> _frames = new List<Frame>();

        /// <summary>
        /// Base speed used by UpdateTrackPosition, raised 1.5 times for controller input.
        /// </summary>
        public float DollySpeed = 2;
        /// <summary>
        /// Left at 0 it is filled from the track in Awake, while a positive inspector value is
        /// kept; at 0 or below the track position is pinned to 0.
        /// </summary>
        public float TrackLength = 0;
        public int FrameCount = 0;

        /// <summary>
        /// Raw target: the focus transform when set, otherwise the camera manager's default target,
        /// otherwise the world origin.
        /// </summary>
        public Vector3 TargetPosition
        {
        	get
        	{
        		if (_focusTarget != null)
        			return _focusTarget.position;
        		
				if (_cameraManager != null)
    		        return _cameraManager.GetDefaultCameraTarget();
					
				return Vector3.zero;
        	}
        }

        #region IFocusHost implementation

        /// <summary>
        /// smooth selects the chased value used for track placement; otherwise the raw target is
        /// returned.
        /// </summary>
        public Vector3 GetFocusTargetPosition(bool smooth)
        {
            if (smooth)
                return _target.Value;
            else
                return TargetPosition;
        }

        /// <summary>
        /// Requires an explicit focus transform, or both managers together with a current avatar.
        /// </summary>
        public bool HasValidTarget
        {
            get
            {
                if (_focusTarget != null)
                    return true;

                if (_sceneManager == null)
                    return false;

                if (_cameraManager == null)
                    return false;

                if (_cameraManager.CurrentAvatar == null)
                    return false;

                return true;
            }
        }

        #endregion

        #region Chase target

        /// <summary>
        /// Copied into the chase every frame in UpdateTarget, so inspector edits apply while
        /// running.
        /// </summary>
        public float TargetDeadZone = 3.0f;
        public float TargetCapZone = 10.0f;
        public float TargetCapSpeed = 30.0f;

        AngularZoneChase _target = new AngularZoneChase();
        #endregion

        #region Reset the target for tween in SkipTween

        /// <summary>
        /// Set by scene or shot changes; the next Update with a valid target snaps to the target
        /// instead of easing along the track.
        /// </summary>
        private bool _skipPending = false;

        public void OnSceneChanged(SceneChangeRequest request, SceneChangeActions actions)
        {
            // A running focus blend is never interrupted by a snap request.
            if (!_trxMod.Active)
                _skipPending = true;
        }

        public void OnShotChanged(SceneCamera newShot)
        {
            if (!_trxMod.Active)
                _skipPending = true;
        }

        public void Awake()
        {
        	// The FocusMod acts on the parent rig and must exist before Update or the event
        	// handlers read _trxMod.Active.
        	_trxMod = new FocusMod(transform.parent, this);
        	
            if (TrackSource != null)
            {
                try
                {
                    float trackLength = 0;
                    using (System.IO.BinaryReader source = new System.IO.BinaryReader(new System.IO.MemoryStream(TrackSource.bytes), 
                        System.Text.ASCIIEncoding.ASCII))
                    {
                        _frames.Clear();

                        var len = source.ReadInt16();
                        var trackName = new string(source.ReadChars(len));
                        var frameCount = source.ReadInt16();
                        for (int i = 0; i < frameCount; ++i)
                        {
                            var frame = new Frame();
                            // Positions are scaled by 0.01 with X mirrored; rotations are composed
                            // as Z, then Y, then X, with the Y and Z angles negated.
                            var x = source.ReadSingle() * 0.01f;
                            var y = source.ReadSingle() * 0.01f;
                            var z = source.ReadSingle() * 0.01f;
                            frame.Position = new Vector3(-x, y, z);

                            x = source.ReadSingle();
                            y = source.ReadSingle();
                            z = source.ReadSingle();
                            frame.Rotation = Quaternion.Euler(0, 0, -z) * Quaternion.Euler(0, -y, 0) * Quaternion.Euler(x, 0, 0);

                            if (_frames.Count > 0)
                            {
                                var move = Vector3.Distance(_frames.Last().Position, frame.Position);
                                var rot = Quaternion.Angle(_frames.Last().Rotation, frame.Rotation);

                                // Frames that neither move 0.0001 nor turn 0.001 degrees from the
                                // last kept frame are dropped. Length counts distance plus 0.2 per
                                // degree: a frame 0.5 away and turned 10 degrees adds 2.5.
                                if (move >= 0.0001f || rot >= 0.001f)
                                {
                                    trackLength += move + 0.2f * rot;
                                    _frames.Add(frame);
                                }
                            }
                            else
                            {
                                _frames.Add(frame);
                            }
                        }
                        
                        // A track reduced to a single frame yields a length of 0.
                        if (TrackLength == 0)
                            TrackLength = trackLength;
                    }
                }
                catch (Exception e)
                {
                    // Frames read before the error stay in _frames, and FrameCount below reflects
                    // them.
                    Debug.LogError("Invalid DollyCam track data!");
                    Debug.LogException(e);
                }
            }

            FrameCount = _frames.Count;
        }

        public void Update()
        {
            if (DEBUG_Frame >= 0 && DEBUG_Frame < _frames.Count)
            {
                SetFrame(DEBUG_Frame);
            }
            else
            {
                // UpdateTrackPosition already places the rig at the best track position; the
                // branches below overwrite that pose with the focus blend, a snap or the eased
                // position.
                UpdateTarget();
                UpdateTrackPosition();
                
                // With no active blend and no valid target, the pose set by UpdateTrackPosition
                // stands for this frame.
                if (_trxMod.Active)
                {
					// Snap requests made during the blend are dropped, so the end of an Unfocus
					// eases back onto the track.
					_skipPending = false;
					_trxMod.Progress(Time.deltaTime);
				}
				else if (HasValidTarget)
                {
	                if (_skipPending)
	                {
	                    SkipTween();
	                    _skipPending = false;
	                }
	                else
	                {
                        SetTweenFrame(_trackPosition.Value);
                    }
				}

                GameObject tmp;
                if (DEBUG_SmoothTargetGizmo)
                {
                    if (_smoothTargetGizmo == null)
                    {
                        tmp = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                        _smoothTargetGizmo = tmp.transform;
                        _smoothTargetGizmo.localScale = new Vector3(0.3f, 0.3f, 0.3f);
                    }
                    _smoothTargetGizmo.position = _target.Value;
                }

                if (DEBUG_TargetGizmo)
                {
                    if (_targetGizmo == null)
                    {
                        tmp = GameObject.CreatePrimitive(PrimitiveType.Capsule);
                        _targetGizmo = tmp.transform;
                        _targetGizmo.localScale = new Vector3(0.1f, 0.3f, 0.1f);
                    }

                    _targetGizmo.position = TargetPosition;
                }
            }
        }

        /// <summary>
        /// Eased track position in fractional frame index units: 3.25 is a quarter of the way from
        /// frame 3 to frame 4.
        /// </summary>
        ContinuousFloat _trackPosition = new ContinuousFloat(0, 1);

        void UpdateTrackPosition()
        {
            var target = _target.Value;
            var cameraPoint = transform.forward;

            var nextPosition = GetBestTrackPos(target);
            SetTweenFrame(nextPosition);

            var nextPoint = transform.forward;

            if (TrackLength > 0)
            {
                // angleAmount ranges from 0.1 to 1.0 and grows with the gap to the best position.
                // With TrackLength 50, 100 frames, DollySpeed 2 and a gap of 10: 0.1 + 0.2 = 0.3,
                // and speed 0.3 * 2 * 100 / 50 = 1.2 index units per second.
                var angleAmount = TrackLength > 0 ? 0.1f + Math.Min(0.9f, Math.Abs(_trackPosition.Value - nextPosition) / TrackLength) : 0.0f;
                var wantedSpeed = angleAmount * GetDollySpeed() * _frames.Count / TrackLength;

                _trackPosition.Change(nextPosition, Time.deltaTime, wantedSpeed);
            }
            else
            {
                _trackPosition.Set(0);
            }
        }

        void UpdateTarget()
        {
            _target.DeadZone = TargetDeadZone;
            _target.CapZone = TargetCapZone;
            _target.CapSpeed = TargetCapSpeed;
            _target.Viewer = transform.position;
            // The viewer is the camera itself, and every track decision reads the chased
            // _target.Value rather than the raw target.
            _target.Chase(TargetPosition, Time.deltaTime);
        }

        #endregion

        #region Motion

        /// <summary>
        /// Snaps the smoothed target, the track position and the rig in one step, with no easing.
        /// </summary>
        void SkipTween()
        {
            if (HasValidTarget)
            {
                Debug.Log("[Dolly] Reset Focus Target due to SkipTween");
                ResetTarget();
                _trackPosition.Set(GetBestTrackPos(TargetPosition));
                SetTweenFrame(_trackPosition.Value);
            }
        }

        void ResetTarget()
        {
            _target.Value = TargetPosition;
        }

        /// <summary>
        /// Projects target onto the line through the rig origin along the camera's forward axis.
        /// </summary>
        Vector3 SnapTargetToViewAxis(Vector3 target)
        {
            var ptrx = transform.parent;
            var origin = ptrx.position;
            var axis = transform.forward;
            var onAxis = origin + Vector3.Dot(target - origin, axis) * axis;
            return onAxis;
        }

        void SetTweenFrame(float trackPos)
        {
            Vector3 newPos;
            Quaternion newRot;
            SampleTrack(trackPos, out newPos, out newRot);

            transform.parent.position = newPos;
            transform.parent.rotation = newRot;
        }

        /// <summary>
        /// Projects the target onto the viewing rays of frames index and index+1 and returns where
        /// it falls between those two points: 0 at the first, 1 at the second, outside [0,1] beyond
        /// them. GetFrame clamps indices, so past either end both rays come from one frame and 0.5
        /// is returned instead of dividing by zero.
        /// </summary>
        float GetTweenFactor(int index, Vector3 target)
        {
            Vector3 inTarget = target;

            var onRay = GetTargetOnRay(index, inTarget);
            var onNextRay = GetTargetOnRay(index + 1, inTarget);

            if (onRay == onNextRay)
                return 0.5f;

            var toInTarget = inTarget - onRay;
            var toNextTarget = onNextRay - onRay;

            return Vector3.Dot(toNextTarget, toInTarget) / toNextTarget.sqrMagnitude;
        }

        /// <summary>
        /// Returns the first segment whose factor lies in [0,1], so 0.25 on segment 3 gives 3.25. A
        /// segment is also taken when the previous factor is above 1 and the next below 0.
        /// Otherwise it returns frame 0 or the last frame, whichever viewing ray passes closer to
        /// the target; a one-frame track gives 0.
        /// </summary>
        public float GetBestTrackPos(Vector3 target)
        {
            var frameCount = _frames.Count - 1;
            for (int i = 0; i < frameCount; ++i)
            {
                var t = GetTweenFactor(i, target);
                if (t >= 0 && t <= 1)
                {
                    return i + t;
                }
                var prev = GetTweenFactor(i - 1, target);
                var next = GetTweenFactor(i + 1, target);
                if (prev > 1 && next < 0)
                {
                    return (i + t);
                }
            }

            var firstError = (GetTargetOnRay(0, target) - target).magnitude;
            var lastError = (GetTargetOnRay(frameCount, target) - target).magnitude;
            if (Math.Abs(firstError) < Math.Abs(lastError))
                return 0;
            return frameCount;
        }

        Frame GetFrame(int i)
        {
            // Clamping lets callers ask for index -1 or one past the end and get the first or last
            // frame.
            i = Math.Max(0, Math.Min(i, _frames.Count - 1));
            return _frames[i];
        }

        Vector3 GetTargetOnRay(int i, Vector3 target)
        {
            var frame = GetFrame(i);
            // A frame views along its back axis. The dot product with this unit direction is the
            // signed distance along the ray, so a target behind the frame projects onto the line's
            // backward extension.
            var ahead = frame.Rotation * Vector3.back;
            var offset = target - frame.Position;

            // find target on ray from frame in direction ahead
            return frame.Position + Vector3.Dot(ahead, offset) * ahead;
        }

        /// <summary>
        /// Called only for DEBUG_Frame, after Update has checked the index; it also resets the
        /// rig's scale to one.
        /// </summary>
        void SetFrame(int index)
        {
            var frame = _frames[index];
            var ptrx = transform.parent;
            ptrx.position = frame.Position;
            ptrx.rotation = frame.Rotation;
            ptrx.localScale = Vector3.one;
        }

        public void SampleTrack(float trackPos, out Vector3 camPosition, out Quaternion camRotation)
        {
            // The integer part picks the frame and the fraction blends toward the next, so 2.4
            // lies 40% of the way from frame 2 to frame 3. GetFrame clamps the upper neighbour, so
            // the last index returns the last frame exactly.
            var i = (int)trackPos;
            var t = trackPos - i;

            var from = GetFrame(i);
            var to = GetFrame(i + 1);

            camPosition = Vector3.Lerp(from.Position, to.Position, t);
            camRotation = Quaternion.Slerp(from.Rotation, to.Rotation, t);
        }

        FocusMod _trxMod = null;

        void SetTarget(SceneObjectBase target)
        {
            if (target == null)
                _focusTarget = null;
            else
                _focusTarget = target.GetFocusTransform();
        }

        /// <summary>
        /// On a valid target both the smoothed target and the eased track position snap to the new
        /// target, then the rig blends from its current pose. Only a name resolving to no object
        /// with zero pan and zoom unfocuses; any other case focuses, using the default target when
        /// the object is missing. Without a valid target only _focusTarget changes.
        /// </summary>
        void OnFocusTargetChanged(string targetName, float zoom, float pan, float duration)
        {
            var target = _sceneManager.GetObject(targetName);
            SetTarget(target);

            Debug.Log("[Dolly] Focus Target Changed: " + targetName + " Zoom: " + zoom + " Pan: " + pan + " Duration: " + duration + " Valid: " + HasValidTarget);
            if (HasValidTarget)
            {
                ResetTarget();
                _trackPosition.Set(GetBestTrackPos(TargetPosition));
                if (target == null && pan == 0 && zoom == 0)
                    _trxMod.Unfocus(duration);
                else
                    _trxMod.Focus(zoom, pan, duration);
            }
        }

        public Transform _focusTarget = null;

        /// <summary>
        /// These subscriptions are removed in OnDestroy.
        /// </summary>
        public void SetComponent(CameraManager component)
        {
            _cameraManager = component;
            _cameraManager.TargetChanged += OnFocusTargetChanged;
            _cameraManager.ShotChanged += OnShotChanged;
        }

        public void SetComponent(SceneManager component)
        {
            _sceneManager = component;
            _sceneManager.SceneChangeComplete += OnSceneChanged;
        }

        public void SetComponent(InputManager component)
        {
            _inputManager = component;
        }

        float GetDollySpeed()
        {
	        // With DollySpeed 2, controller input gives 3.
	        if (_inputManager != null && _inputManager.IsController())
	        	return DollySpeed * 1.5f;
	        else
	        	return DollySpeed;
        }
        #endregion


        public void OnDestroy()
        {
        	if (_sceneManager != null)
        	{
	            _sceneManager.SceneChangeComplete -= OnSceneChanged;
        	}
            
            if (_cameraManager != null)
            {
                _cameraManager.TargetChanged -= OnFocusTargetChanged;
                _cameraManager.ShotChanged -= OnShotChanged;
            }
        }
	}
}
