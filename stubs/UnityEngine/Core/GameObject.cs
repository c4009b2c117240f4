// Stand-in for UnityEngine.GameObject (Unity 4 shortcut properties included): components, active state, tags, layers, Find.
using System;
using System.Collections.Generic;
using UnityEngine.Hosting;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal string m_Tag = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			m_Name = name;
			m_Transform = new Transform();
			Internal_Attach(m_Transform);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components)
				AddComponent(t);
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_Transform; t != null; t = t.m_Parent)
					if (!t.m_GameObject.m_ActiveSelf) return false;
				return true;
			}
		}

		/// <summary>
		/// Any value is kept here, while Unity accepts only layers 0 to 31.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any string is taken as a tag, and lookups of an unknown tag just match nothing, while
		/// Unity raises an error for a tag not defined in its tag manager.
		/// </summary>
		public string tag { get { return m_Tag; } set { m_Tag = value; } }

		public Animation animation { get { return GetComponent<Animation>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			List<Behaviour> before = PlayerLoop.Behaviours(this);
			m_ActiveSelf = value;
			foreach (Behaviour b in before)
				PlayerLoop.Refresh(b);
		}

		public bool CompareTag(string tag) { return m_Tag == tag; }

		internal void Internal_Attach(Component c)
		{
			c.m_GameObject = this;
			m_Components.Add(c);
			PlayerLoop.Attached(c);
		}

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in new[] { r.m_Type0, r.m_Type1 })
					if (t != null && !t.IsAbstract && GetComponent(t) == null)
						AddComponent(t);
			Component c = (Component)Cloner.Create(componentType);
			Internal_Attach(c);
			if (c is Behaviour)
				PlayerLoop.Refresh((Behaviour)c);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component[] GetComponents(Type type) { return Collect<Component>(type, false, false, false); }

		public T[] GetComponents<T>() { return Collect<T>(typeof(T), false, false, false); }

		public Component GetComponentInChildren(Type type)
		{
			Component[] all = Collect<Component>(type, true, false, true);
			return all.Length > 0 ? all[0] : null;
		}

		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }

		public Component[] GetComponentsInChildren(Type type) { return Collect<Component>(type, true, false, false); }


		public T[] GetComponentsInChildren<T>() { return Collect<T>(typeof(T), true, false, false); }


		T[] Collect<T>(Type type, bool children, bool includeInactive, bool first)
		{
			List<T> found = new List<T>();
			Collect(this, type, children, includeInactive || !children, first, found);
			return found.ToArray();
		}

		static void Collect<T>(GameObject go, Type type, bool children, bool includeInactive, bool first, List<T> found)
		{
			if (!includeInactive && !go.activeInHierarchy) return;
			foreach (Component c in go.m_Components)
				if (type.IsInstanceOfType(c) && (!first || found.Count == 0)) found.Add((T)(object)c);
			if (children)
				foreach (Transform t in go.m_Transform.m_Children.ToArray())
					Collect(t.m_GameObject, type, true, includeInactive, first, found);
		}

		/// <summary>
		/// The object is left as it is, while Unity poses it as the clip would at that time.
		/// </summary>
		public void SampleAnimation(AnimationClip clip, float time) { }

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			// The mesh holds no geometry, only the primitive's name, while Unity assigns its
			// built-in mesh.
			go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
			go.AddComponent<MeshRenderer>();
			go.AddComponent(type == PrimitiveType.Sphere ? typeof(SphereCollider) : type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder ? typeof(CapsuleCollider) : type == PrimitiveType.Cube ? typeof(BoxCollider) : typeof(MeshCollider));
			return go;
		}

		public static GameObject Find(string name)
		{
			string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
			foreach (GameObject go in FindObjectsOfType<GameObject>())
			{
				if (parts.Length == 1 && name[0] != '/')
				{
					if (go.m_Name == name) return go;
				}
				else if (go.m_Transform.m_Parent == null && go.m_Name == parts[0])
				{
					Transform t = parts.Length > 1 ? go.m_Transform.Find(parts[1]) : go.m_Transform;
					if (t != null && t.m_GameObject.activeInHierarchy) return t.m_GameObject;
				}
			}
			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject go in FindObjectsOfType<GameObject>())
				if (go.m_Tag == tag) found.Add(go);
			return found.ToArray();
		}
	}
}
