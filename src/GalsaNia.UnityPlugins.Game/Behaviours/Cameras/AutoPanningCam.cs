using UnityEngine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.SceneObjects;
namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras{
  /// <summary>
  /// Gameplay camera that drags pans to follow some other object and keep it in frame. Ignores yaw and pitch inputs.
  /// </summary>
  [RequireComponent(typeof(Camera))]
  [AddComponentMenu("GalsaNia/Camera/Auto Panning Cam")]
  public class AutoPanningCam : MonoBehaviour, IApplicationComponentBehaviour<CameraManager>, IApplicationComponentBehaviour<SceneManager> {

	/// <summary>
	/// Pan to this target's closest point to the line segment between Min and Max.
	/// </summary>
	public Transform Target = null;
	
	/// <summary>
	/// Clamps the camera to this segment, which is assumed to exist on the XZ plane.
	/// </summary>
	
	public Transform Min = null;
	public Transform Max = null;
	public Transform DebugDummy = null;
	
	bool _hasFocusPoint = false;
	Vector3 _focusPoint = Vector3.zero;
	
	/// <summary>
	/// How quickly to approach the target pan point.
	/// </summary>
	public float Agility = 2f;
	/// <summary>
	/// Controls the acceleration of approaching the target pan point.
	/// </summary>
	public float Exponent = 1.5f;
	/// <summary>
	/// Current focus must be at least this far away from the target to begin approaching.
	/// </summary>
	public float DeadZone = 0.2f;
	
	public void Start() {}
	public void Update() 
	{
		// A disabled camera forgets its focus, so when it is enabled again it snaps straight to
		// the target instead of easing in from a stale point.
		if (!camera.enabled)
		{
			_hasFocusPoint = false;
			return;
		}
		//Target position
		Vector3 targetPoint = ClosestPointOnLine(Min.position, Max.position, Target.position);
		
		//Easing into target position
		if (_hasFocusPoint)
		{
			//Vector from current to target focus point
			Vector3 d = targetPoint - _focusPoint;
			//Distance between current focus point and target focus point
			float dist = d.magnitude;
			//Low agility is slower and smoother. dist in [0, 1] having moderate/steep acceleration.
			float displacement = Mathf.Pow(dist, Exponent) * Time.deltaTime * Agility;
			//Dead zone around target, rubber band effect
			if (dist > DeadZone)
			{
				// Capping the step at dist stops a long frame or high Agility from overshooting
				// the target. For example, dist 4 with Exponent 1.5 gives 8, times deltaTime 0.5
				// and Agility 2 gives 8, which is capped to 4.
				displacement = Mathf.Clamp(displacement, 0f, dist);
				_focusPoint += displacement*d.normalized;
			}
		}
		else _focusPoint = targetPoint;
		
		_hasFocusPoint = true;
		
		transform.LookAt(_focusPoint);
		if(DebugDummy!=null)DebugDummy.position = _focusPoint;
	}

	/// <summary>
	/// Given 3 points where two define a line, p defines a third and neither a-p nor p-b are both obtuse, 
	/// return a projection of p onto a-b guaranteed to lie on the segment a-b
	/// </summary>
	private Vector3 ClosestPointOnLine(Vector3 a, Vector3 b, Vector3 p)
	{
		//Vector from a to p
		Vector3 ap = p - a;
		//Vector from a to b
		Vector3 ab = b - a;
		
		//Compute projection of a-p onto a-b, normalized to segment size
		float magnitude = (Vector3.Dot(ab.normalized, ap))/ab.magnitude;
		// Clamping keeps the result between Min and Max. With a=(0,0,0), b=(10,0,0) and
		// p=(15,0,3), the ratio is 1.5 and is clamped to 1, giving (10,0,0).
		return a + ab * Mathf.Clamp(magnitude, 0f, 1f);
	}

    CameraManager _cameraManager = null;
    SceneManager _sceneManager = null;

    public void SetComponent(CameraManager component) {
      // Skipping the same manager avoids subscribing the handler twice.
      if (_cameraManager != component) {
        if (_cameraManager != null) {
          _cameraManager.ShotChanged -= OnShotChanged;
          _cameraManager = null;
        }

        if (component != null) {
          _cameraManager = component;
          _cameraManager.ShotChanged += OnShotChanged;
        }
      }
    }

    private void OnShotChanged(SceneCamera newShot) {
      // A shot change snaps the focus only while there is no focus point yet, so easing already in
      // progress is not interrupted.
      if(!_hasFocusPoint) SetFocus();
    }

    public void SetComponent(SceneManager component) {
      if (_sceneManager != component) {
        if (_sceneManager != null) {
          _sceneManager.SceneChangeComplete -= OnSceneChangeComplete;
          _sceneManager = null;
        }

        if (component != null) {
          _sceneManager = component;
          _sceneManager.SceneChangeComplete += OnSceneChangeComplete;
        }
      }
    }

    private void OnDestroy() {
      if (_cameraManager != null) _cameraManager.ShotChanged -= OnShotChanged;
      if (_sceneManager != null) _sceneManager.SceneChangeComplete -= OnSceneChangeComplete;
    }

    private void OnSceneChangeComplete(SceneChangeRequest request, SceneChangeActions actions) {
      // After a scene change the camera snaps to the new target without easing.
      SetFocus();
    }

    private void SetFocus() {
      if (Target != null) {
        _focusPoint = ClosestPointOnLine(Min.position, Max.position, Target.position);
        transform.LookAt(_focusPoint);
      }
    }
  }
}
