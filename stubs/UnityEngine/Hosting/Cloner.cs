// Instantiate for the UnityEngine stand-in: a deep copy of a GameObject hierarchy and its components' serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace UnityEngine.Hosting
{
	/// <summary>
	/// Instantiate works in two passes. CloneTree rebuilds the hierarchy with fresh components and
	/// records each original-to-copy pair in a map keyed by reference; CopyFields then fills every
	/// component's fields. As a result, references into the copied hierarchy point at the copies,
	/// while references outside it stay shared. PlayerLoop.Activate runs only after all fields are
	/// set.
	/// </summary>
	internal static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		sealed class SameObject : IEqualityComparer<object>
		{
			public new bool Equals(object x, object y) { return ReferenceEquals(x, y); }
			public int GetHashCode(object o) { return RuntimeHelpers.GetHashCode(o); }
		}

		// the parameterless constructor, else the shortest one with default arguments (Material(Shader), Texture2D(int, int), ...)
		internal static object Create(Type type)
		{
			ConstructorInfo best = null;
			foreach (ConstructorInfo c in type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				if (best == null || c.GetParameters().Length < best.GetParameters().Length) best = c;
			ParameterInfo[] ps = best.GetParameters();
			object[] args = new object[ps.Length];
			for (int i = 0; i < ps.Length; i++)
				args[i] = ps[i].ParameterType.IsValueType ? Activator.CreateInstance(ps[i].ParameterType) : null;
			try
			{
				return best.Invoke(args);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation, bool rename = true)
		{
			if (ReferenceEquals(original, null) || original.m_Destroyed)
				throw new ArgumentException("The Object you want to instantiate is null.");
			Dictionary<object, object> map = new Dictionary<object, object>(new SameObject());
			Component component = original as Component;
			GameObject source = original as GameObject ?? (component != null ? component.m_GameObject : null);
			if (source == null)
			{
				Object copy = (Object)Create(original.GetType());
				map[original] = copy;
				CopyFields(original, copy, map);
				copy.m_Name = original.m_Name + (rename ? "(Clone)" : "");
				if (copy is ScriptableObject) PlayerLoop.Wake((ScriptableObject)copy);
				return copy;
			}
			List<Component> components = new List<Component>();
			GameObject go = CloneTree(source, null, map, components);
			foreach (Component c in components)
				CopyFields(c, map[c], map);
			if (rename) go.m_Name = source.m_Name + "(Clone)";
			if (position.HasValue)
			{
				go.m_Transform.position = position.Value;
				go.m_Transform.rotation = rotation.Value;
			}
			PlayerLoop.Activate(go);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map, List<Component> components)
		{
			GameObject go = new GameObject(source.m_Name) { m_Tag = source.m_Tag, layer = source.layer, m_ActiveSelf = source.m_ActiveSelf };
			Transform t = go.m_Transform, st = source.m_Transform;
			map[source] = go;
			map[st] = t;
			t.localPosition = st.localPosition;
			t.localRotation = st.localRotation;
			t.localScale = st.localScale;
			if (parent != null)
			{
				t.m_Parent = parent;
				parent.m_Children.Add(t);
			}
			foreach (Component c in source.m_Components)
			{
				if (c is Transform) continue;
				Component n = (Component)Create(c.GetType());
				if (c is Behaviour) ((Behaviour)n).m_Enabled = ((Behaviour)c).m_Enabled;
				go.Internal_Attach(n);
				map[c] = n;
				components.Add(c);
			}
			foreach (Transform child in st.m_Children)
				CloneTree(child.m_GameObject, t, map, components);
			return go;
		}

		// Unity's own types keep all their state; script fields are copied as Unity serializes them
		static void CopyFields(object source, object target, Dictionary<object, object> map)
		{
			for (Type t = source.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
			{
				bool all = t.Namespace == "UnityEngine";
				foreach (FieldInfo f in t.GetFields(Fields))
					if (all ? !typeof(Delegate).IsAssignableFrom(f.FieldType) : Serialized(f))
						f.SetValue(target, Copy(f.GetValue(source), all, map));
			}
		}

		static bool Serialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
			if (!f.IsPublic && !Array.Exists(f.GetCustomAttributes(true), a => a.GetType().Name == "SerializeField")) return false;
			return Serializable(f.FieldType);
		}

		static bool Serializable(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Serializable(t.GetElementType());
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Namespace == "UnityEngine") return true;
			return t.IsSerializable && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t) && (t.Namespace == null || !t.Namespace.StartsWith("System"));
		}

		static object Copy(object value, bool all, Dictionary<object, object> map)
		{
			if (value == null) return null;
			object done;
			if (value is Object) return map.TryGetValue(value, out done) ? done : value;
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || value is string || value is Delegate || t.IsValueType && t.Namespace == "UnityEngine") return value is Delegate ? null : value;
			// A plain object reached twice is copied once, so both fields share the copy and
			// cycles stop here. Unity's serializer instead gives each field its own copy of a
			// shared plain object.
			if (!t.IsValueType && map.TryGetValue(value, out done)) return done;
			all |= t.Namespace == "UnityEngine";
			Array array = value as Array;
			if (array != null)
			{
				Array a = (Array)array.Clone();
				map[value] = a;
				if (a.Rank == 1)
					for (int i = 0; i < a.Length; i++) a.SetValue(Copy(array.GetValue(i), all, map), i);
				return a;
			}
			if (value is IDictionary || value is IList && t.IsGenericType)
			{
				object n = Activator.CreateInstance(t);
				map[value] = n;
				if (value is IDictionary)
					foreach (DictionaryEntry e in (IDictionary)value) ((IDictionary)n)[Copy(e.Key, all, map)] = Copy(e.Value, all, map);
				else
					foreach (object x in (IList)value) ((IList)n).Add(Copy(x, all, map));
				return n;
			}
			if (t.Namespace != null && t.Namespace.StartsWith("System")) return value;
			object copy = t.IsValueType ? value : all || t.GetConstructor(Type.EmptyTypes) == null ? FormatterServices.GetUninitializedObject(t) : Activator.CreateInstance(t);
			if (!t.IsValueType) map[value] = copy;
			for (Type x = t; x != null && x != typeof(object); x = x.BaseType)
				foreach (FieldInfo f in x.GetFields(Fields))
					if (all || Serialized(f))
						f.SetValue(copy, Copy(f.GetValue(value), all, map));
			return copy;
		}
	}
}
