// Stand-in for UnityEngine.Transform.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		public Vector3 position { get; set; }
		public Vector3 localPosition { get; set; }
		public Quaternion rotation { get; set; }
		public Quaternion localRotation { get; set; }
		public Vector3 localScale { get; set; }
		public Vector3 lossyScale { get { return localScale; } }
		public Vector3 eulerAngles { get; set; }
		public Vector3 localEulerAngles { get; set; }
		public Vector3 forward { get; set; }
		public Vector3 right { get; set; }
		public Vector3 up { get; set; }
		public Transform parent { get; set; }
		public Transform root { get { return this; } }
		public int childCount { get { return 0; } }
		public Matrix4x4 localToWorldMatrix { get { return Matrix4x4.identity; } }
		public Matrix4x4 worldToLocalMatrix { get { return Matrix4x4.identity; } }
		public void SetParent(Transform parent) { }
		public void SetParent(Transform parent, bool worldPositionStays) { }
		public Transform GetChild(int index) { return null; }
		public Transform Find(string name) { return null; }
		public Transform FindChild(string name) { return null; }
		public void DetachChildren() { }
		public bool IsChildOf(Transform parent) { return false; }
		public IEnumerator GetEnumerator() { return new List<Transform>().GetEnumerator(); }
		public void LookAt(Transform target) { }
		public void LookAt(Transform target, Vector3 worldUp) { }
		public void LookAt(Vector3 worldPosition) { }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp) { }
		public void Rotate(Vector3 eulerAngles) { }
		public void Rotate(Vector3 eulerAngles, Space relativeTo) { }
		public void Rotate(float xAngle, float yAngle, float zAngle) { }
		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) { }
		public void Rotate(Vector3 axis, float angle) { }
		public void Rotate(Vector3 axis, float angle, Space relativeTo) { }
		public void Translate(Vector3 translation) { }
		public void Translate(Vector3 translation, Space relativeTo) { }
		public void Translate(float x, float y, float z) { }
		public void Translate(float x, float y, float z, Space relativeTo) { }
		public Vector3 TransformPoint(Vector3 position) { return position; }
		public Vector3 InverseTransformPoint(Vector3 position) { return position; }
		public Vector3 TransformDirection(Vector3 direction) { return direction; }
		public Vector3 InverseTransformDirection(Vector3 direction) { return direction; }
	}
}
