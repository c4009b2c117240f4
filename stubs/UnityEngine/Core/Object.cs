// Stand-in for UnityEngine.Object (Unity 4/5 API).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		public string name { get; set; }
		public HideFlags hideFlags { get; set; }
		public int GetInstanceID() { return 0; }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override bool Equals(object other) { return base.Equals(other); }
		public override string ToString() { return name; }
		public static implicit operator bool(Object exists) { return !ReferenceEquals(exists, null); }
		public static bool operator ==(Object x, Object y) { return ReferenceEquals(x, y); }
		public static bool operator !=(Object x, Object y) { return !(x == y); }
		public static void Destroy(Object obj) { }
		public static void Destroy(Object obj, float t) { }
		public static void DestroyImmediate(Object obj) { }
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { }
		public static void DontDestroyOnLoad(Object target) { }
		public static Object Instantiate(Object original) { return null; }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return null; }
		public static T Instantiate<T>(T original) where T : Object { return null; }
		public static Object FindObjectOfType(Type type) { return null; }
		public static T FindObjectOfType<T>() where T : Object { return null; }
		public static Object[] FindObjectsOfType(Type type) { return new Object[0]; }
		public static T[] FindObjectsOfType<T>() where T : Object { return new T[0]; }
		public static Object[] FindSceneObjectsOfType(Type type) { return new Object[0]; }
	}
}
