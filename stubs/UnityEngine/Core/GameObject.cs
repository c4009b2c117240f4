// Stand-in for UnityEngine.GameObject (Unity 4 shortcut properties included).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		public GameObject() { }
		public GameObject(string name) { }
		public GameObject(string name, params Type[] components) { }
		public Transform transform { get { return null; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return true; } }
		public bool activeInHierarchy { get { return true; } }
		public int layer { get; set; }
		public string tag { get; set; }
		public bool isStatic { get; set; }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }
		public void SetActive(bool value) { }
		public bool CompareTag(string tag) { return this.tag == tag; }
		public Component AddComponent(Type componentType) { return null; }
		public T AddComponent<T>() where T : Component { return null; }
		public Component GetComponent(Type type) { return null; }
		public T GetComponent<T>() { return default(T); }
		public Component[] GetComponents(Type type) { return null; }
		public T[] GetComponents<T>() { return null; }
		public Component GetComponentInChildren(Type type) { return null; }
		public T GetComponentInChildren<T>() { return default(T); }
		public Component[] GetComponentsInChildren(Type type) { return null; }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return null; }
		public T[] GetComponentsInChildren<T>() { return null; }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return null; }
		public Component GetComponentInParent(Type type) { return null; }
		public T GetComponentInParent<T>() { return default(T); }
		public void SampleAnimation(AnimationClip clip, float time) { }
		public static GameObject CreatePrimitive(PrimitiveType type) { return null; }
		public static GameObject Find(string name) { return null; }
		public static GameObject FindWithTag(string tag) { return null; }
		public static GameObject FindGameObjectWithTag(string tag) { return null; }
		public static GameObject[] FindGameObjectsWithTag(string tag) { return null; }
	}
}
