/*
 * Simulates a chain of transforms that sway like a branch, each joint knowing its parent and one
 * child. CalculateForces walks down the child links, splitting each joint's accumulated force into
 * a part along the line to its parent, which is added to the parent's force, and a sideways part
 * that turns the joint. Move then walks down the same links, integrating a rotation vector per
 * joint and placing each transform at its parent's position plus its rotated rest offset.
 */
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours {
  public class BranchJoint {
    private Transform _target;
    private BranchJoint _parent;
    private BranchJoint _child;

    private Vector3 _angularVelocity = Vector3.zero;
    private Vector3 _localRotation = Vector3.zero;

    private Vector3 _localForce;
    private Vector3 _translationForce;
    private Vector3 _angularForce;

    private Vector3 _originalPosition;
    private Vector3 _originalFromParent;

    private float _mass = 1f;

    /// <summary>
    /// The parent's position is read now, so a parent must be in its rest pose when the child is
    /// built; mass grows linearly with rank, e.g. rank 3 gives 3.
    /// </summary>
    public BranchJoint(Transform target, BranchJoint parent, int rank) {
      _originalPosition = target.position;

      if (parent != null)
        _originalFromParent = target.position - parent.CurrentPosition;

      _target = target;
      _parent = parent;
      _mass = 1f * rank;
    }

    public Vector3 TranslationForce { get { return _translationForce; } }
    public Vector3 AngularForce { get { return _angularForce; } }
    public Vector3 AngularVelocity { get { return _angularVelocity; } }

    public Vector3 CurrentPosition { get { return _target.position; } }

    public BranchJoint Child { get { return _child; } set { _child = value; } }
    public Vector3 ParentPosition { get { return _parent == null ? _target.position : _parent.CurrentPosition; } }

    internal void CalculateForces() {
      if (_parent != null) {
        Vector3 toParent = _target.position - _parent.CurrentPosition;
        toParent.Normalize();

        // Projection onto the unit parent direction: a force (0,2,0) on a joint straight above its
        // parent gives translation (0,2,0) and no angular part.
        float dot = Vector3.Dot(toParent, _localForce);

        _translationForce = toParent * dot;
        _angularForce = _localForce - _translationForce;

        _parent.AddToLocalForce(_translationForce);
      }

      if (_child != null)
        _child.CalculateForces();
    }

    public void AddToLocalForce(Vector3 force) {
      _localForce += force;
    }

    internal void ResetLocalForce() {
      _localForce = Vector3.zero;
    }

    internal void Move(Vector3 parentRotation, float deltaTime, float damping, float rigidity) {
      if (_parent != null) {
        Vector3 toParent = _target.position - _parent.CurrentPosition;
        float distance = toParent.magnitude;

        // Point mass at the branch length, I = d²·m; needs a non-zero distance to the parent
        // because the torque is divided by it.
        float momemtOfInertia = distance * distance * _mass;

        Vector3 torque = Vector3.Cross(toParent, _angularForce);
        Vector3 angularAcceleration = torque / momemtOfInertia;

        _localRotation += _angularVelocity * deltaTime + 0.5f * angularAcceleration * deltaTime * deltaTime;

        _angularVelocity += angularAcceleration * deltaTime;
        // Damping is applied per second: damping 0.5 over a 0.1 s step scales the velocity by
        // 0.5^0.1, about 0.93, so ten such steps match one 1 s step.
        _angularVelocity *= Mathf.Pow(damping, deltaTime);

        // Rigidity acts as a spring pulling the accumulated rotation back toward zero.
        _angularVelocity -= _localRotation * Mathf.Pow(rigidity, deltaTime);

        Vector3 localAxis = _localRotation + parentRotation;
        float angle = localAxis.magnitude;
        localAxis.Normalize();

        // Below 0.01 radians the rest offset is used as is; above it the matrix is Rodrigues'
        // axis-angle rotation about the summed rotation vector.
        if (Mathf.Abs(angle) > 0.01) {
          float sinAngle = Mathf.Sin(angle),
            cosAngle = Mathf.Cos(angle),
            oneMinCos = 1f - cosAngle;

          Matrix4x4 rotation = Matrix4x4.identity;
          rotation.m00 = cosAngle + localAxis.x * localAxis.x * oneMinCos; /* rotation m11 */
          rotation.m01 = localAxis.x * localAxis.y * oneMinCos - localAxis.z * sinAngle; /* rotation m21 */
          rotation.m02 = localAxis.x * localAxis.z * oneMinCos + localAxis.y * sinAngle; /* rotation m31 */
          rotation.m10 = localAxis.x * localAxis.y * oneMinCos + localAxis.z * sinAngle; /* rotation m12 */
          rotation.m11 = cosAngle + localAxis.y * localAxis.y * oneMinCos; /* rotation m22 */
          rotation.m12 = localAxis.y * localAxis.z * oneMinCos - localAxis.x * sinAngle; /* rotation m32 */
          rotation.m20 = localAxis.x * localAxis.z * oneMinCos - localAxis.y * sinAngle; /* rotation m13 */
          rotation.m21 = localAxis.y * localAxis.z * oneMinCos + localAxis.x * sinAngle; /* rotation m23 */
          rotation.m22 = cosAngle + localAxis.z * localAxis.z * oneMinCos; /* rotation m33 */
          rotation.m33 = 1.0f;

          Vector3 rotatedDifference = rotation.MultiplyVector(_originalFromParent);
          _target.position = _parent.CurrentPosition + rotatedDifference;
        }
        else {
          _target.position = _parent.CurrentPosition + _originalFromParent;
        }

      }
      // The child receives this joint's own local rotation, which it adds to its own before
      // rotating its offset.
      if (_child != null) _child.Move(_localRotation, deltaTime, damping, rigidity);
    }


  }
}
