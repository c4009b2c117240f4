// The UnityEngine stand-in's object registry, messages, coroutine scheduler, deferred destroys and level loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Hosting
{
	/// <summary>
	/// Frame runs once per frame, driven by the host with the seconds to advance. Time follows
	/// those seconds rather than a clock. Fixed steps only resume WaitForFixedUpdate coroutines,
	/// since no FixedUpdate message is sent. Then Start, Update, coroutines, LateUpdate, camera
	/// image effects, a single OnGUI (Unity calls it per GUI event), end-of-frame coroutines,
	/// queued destroys, level loads and quit run in that order. Behaviours on objects made while an
	/// asset loads are never listed, so they get no messages.
	/// </summary>
	internal static class PlayerLoop
	{
		static readonly List<Object> s_Objects = new List<Object>();
		static readonly List<Behaviour> s_Behaviours = new List<Behaviour>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<Object> s_PendingDestroy = new List<Object>();
		static readonly List<AsyncOperation> s_LevelLoads = new List<AsyncOperation>();
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_Messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		internal static int s_LoadingAssets;
		static int s_NextInstanceID, s_Stage;
		static bool s_QuitSent;

		internal static void Register(Object o)
		{
			o.m_InstanceID = ++s_NextInstanceID;
			o.m_IsAsset = s_LoadingAssets > 0;
			s_Objects.Add(o);
		}

		internal static void Attached(Component c)
		{
			c.m_IsAsset = c.m_GameObject.m_IsAsset;
			if (c is Behaviour && !c.m_IsAsset) s_Behaviours.Add((Behaviour)c);
		}

		internal static Object[] FindObjects(Type type, bool all)
		{
			List<Object> found = new List<Object>();
			foreach (Object o in s_Objects)
			{
				GameObject go = o as GameObject ?? (o is Component ? ((Component)o).m_GameObject : null);
				if (type.IsInstanceOfType(o) && (all || !o.m_IsAsset && (go != null ? go.activeInHierarchy : !(o is Component))))
					found.Add(o);
			}
			Array result = Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), found.Count);
			((ICollection)found).CopyTo(result, 0);
			return (Object[])result;
		}

		internal static List<Behaviour> Behaviours(GameObject go)
		{
			List<Behaviour> list = new List<Behaviour>();
			foreach (Component c in go.m_Components)
				if (c is Behaviour) list.Add((Behaviour)c);
			foreach (Transform t in go.m_Transform.m_Children)
				list.AddRange(Behaviours(t.m_GameObject));
			return list;
		}

		// Awake when the object first becomes active, OnEnable/OnDisable when "enabled and active" changes
		internal static void Refresh(Behaviour b)
		{
			if (b.m_Destroyed || b.m_IsAsset || b.m_GameObject == null) return;
			bool active = b.m_GameObject.activeInHierarchy;
			if (active && !b.m_Awoken)
			{
				b.m_Awoken = true;
				Send(b, "Awake");
			}
			bool on = b.m_Awoken && !b.m_Destroyed && b.m_Enabled && b.m_GameObject.activeInHierarchy;
			if (on != b.m_OnEnableSent)
			{
				b.m_OnEnableSent = on;
				Send(b, on ? "OnEnable" : "OnDisable");
			}
			if (!active && b is MonoBehaviour) StopCoroutines((MonoBehaviour)b, null, null);
		}

		internal static void Activate(GameObject go)
		{
			foreach (Behaviour b in Behaviours(go))
				Refresh(b);
		}

		internal static void Wake(ScriptableObject so)
		{
			Send(so, "Awake");
			Send(so, "OnEnable");
		}

		internal static MethodInfo FindMessage(Type type, string name, int argc)
		{
			Dictionary<string, MethodInfo> known;
			MethodInfo found;
			if (!s_Messages.TryGetValue(type, out known)) s_Messages[type] = known = new Dictionary<string, MethodInfo>();
			if (known.TryGetValue(name, out found)) return found;
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && !m.IsGenericMethodDefinition && (m.GetParameters().Length == argc || m.GetParameters().Length == 0))
					{
						found = m;
						break;
					}
			return known[name] = found;
		}

		internal static object Send(object target, string message, params object[] args)
		{
			MethodInfo m = FindMessage(target.GetType(), message, args.Length);
			if (m == null) return null;
			try
			{
				return m.Invoke(target, m.GetParameters().Length == 0 ? null : args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		internal static void SendAll(string message, params object[] args)
		{
			foreach (Behaviour b in s_Behaviours.ToArray())
				if (Runs(b)) Send(b, message, args);
		}

		static bool Runs(Behaviour b) { return b.m_OnEnableSent && !b.m_Destroyed; }

		static void StartIfNeeded(Behaviour b)
		{
			if (!Runs(b) || b.m_Started) return;
			b.m_Started = true;
			IEnumerator routine = Send(b, "Start") as IEnumerator;
			if (routine != null && b is MonoBehaviour) StartCoroutine((MonoBehaviour)b, routine, null);
		}

		internal static void Frame(float deltaSeconds)
		{
			Time.frameCount++;
			// realtimeSinceStartup also advances only by the seconds fed, unlike Unity's wall
			// clock, so a frame fed zero seconds leaves every time value unchanged.
			Time.realtimeSinceStartup += deltaSeconds;
			Time.deltaTime = Math.Min(deltaSeconds, Time.maximumDeltaTime) * Time.timeScale;
			Time.time += Time.deltaTime;
			float step = Math.Max(Time.fixedDeltaTime, 0.0001f);
			while (Time.fixedTime + step <= Time.time)
			{
				Time.fixedTime += step;
				RunCoroutines(1);
			}
			Behaviour[] all = s_Behaviours.ToArray();
			foreach (Behaviour b in all)
				StartIfNeeded(b);
			foreach (Behaviour b in all)
			{
				StartIfNeeded(b);
				if (Runs(b)) Send(b, "Update");
			}
			RunCoroutines(0);
			foreach (Behaviour b in all)
				if (Runs(b) && b.m_Started) Send(b, "LateUpdate");
			RenderCameras();
			foreach (Behaviour b in all)
				if (Runs(b) && b.m_Started) Send(b, "OnGUI");
			RunCoroutines(2);
			while (s_PendingDestroy.Count > 0)
			{
				Object o = s_PendingDestroy[0];
				s_PendingDestroy.RemoveAt(0);
				DestroyNow(o);
			}
			LoadLevels();
			if (Engine.QuitRequested && !s_QuitSent)
			{
				s_QuitSent = true;
				SendAll("OnApplicationQuit");
			}
			InputFeed.EndFrame();
		}

		// rendering draws nothing: each live camera, by depth, hands its frame through the image effects on its object
		static void RenderCameras()
		{
			foreach (Camera cam in Camera.allCameras)
			{
				List<Behaviour> fx = new List<Behaviour>();
				foreach (Component c in cam.m_GameObject.m_Components)
				{
					Behaviour b = c as Behaviour;
					if (b != null && Runs(b) && b.m_Started && FindMessage(b.GetType(), "OnRenderImage", 2) != null) fx.Add(b);
				}
				if (fx.Count == 0) continue;
				RenderTexture src = RenderTexture.GetTemporary(cam.pixelWidth, cam.pixelHeight, 24);
				for (int i = 0; i < fx.Count; i++)
				{
					RenderTexture dst = i == fx.Count - 1 ? cam.targetTexture : RenderTexture.GetTemporary(cam.pixelWidth, cam.pixelHeight, 24);
					Send(fx[i], "OnRenderImage", src, dst);
					RenderTexture.ReleaseTemporary(src);
					src = dst;
				}
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			if (routine == null) return null;
			if (owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy || owner.m_Destroyed)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { m_Owner = owner, m_Routine = routine, m_Name = name };
			s_Coroutines.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			bool more;
			try
			{
				more = co.m_Routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (co.m_Done) return;
			if (!more)
			{
				co.m_Done = true;
				s_Coroutines.Remove(co);
				if (co.m_Continue != null && !co.m_Continue.m_Done) Step(co.m_Continue);
				return;
			}
			object wait = co.m_Routine.Current;
			co.m_Wait = wait;
			co.m_Frame = Time.frameCount;
			co.m_Stage = s_Stage;
			if (wait is WaitForSeconds) co.m_Until = Time.time + ((WaitForSeconds)wait).m_Seconds;
			Coroutine child = wait as Coroutine;
			if (wait is IEnumerator)
			{
				child = new Coroutine { m_Owner = co.m_Owner, m_Routine = (IEnumerator)wait, m_Continue = co };
				co.m_Wait = child;
				s_Coroutines.Add(child);
				Step(child);
			}
			else if (child != null)
			{
				if (child.m_Done) co.m_Wait = null;
				else child.m_Continue = co;
			}
		}

		// pass 0: after Update (null, WaitForSeconds, WWW, AsyncOperation); 1: a fixed step; 2: the end of the frame
		static void RunCoroutines(int pass)
		{
			int stage = ++s_Stage;
			foreach (Coroutine co in s_Coroutines.ToArray())
			{
				if (co.m_Done || co.m_Stage >= stage) continue;
				object w = co.m_Wait;
				bool ready;
				if (w is WaitForEndOfFrame) ready = pass == 2;
				else if (w is WaitForFixedUpdate) ready = pass == 1;
				else if (pass != 0 || co.m_Frame >= Time.frameCount || w is Coroutine) ready = false;
				else if (w is WaitForSeconds) ready = Time.time >= co.m_Until;
				else if (w is WWW) ready = ((WWW)w).isDone;
				else if (w is AsyncOperation) ready = ((AsyncOperation)w).isDone;
				else ready = true;
				if (ready) Step(co);
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine, string name)
		{
			foreach (Coroutine co in s_Coroutines.ToArray())
				if (co.m_Owner == (object)owner && (routine == null || co.m_Routine == routine) && (name == null || co.m_Name == name))
				{
					co.m_Done = true;
					s_Coroutines.Remove(co);
				}
		}

		internal static void DestroyLater(Object o)
		{
			if (!s_PendingDestroy.Contains(o)) s_PendingDestroy.Add(o);
		}

		internal static void DestroyNow(Object o)
		{
			if (o.m_Destroyed) return;
			GameObject go = o as GameObject;
			Component c = o as Component;
			if (go != null)
			{
				List<Behaviour> behaviours = Behaviours(go);
				foreach (Behaviour b in behaviours)
					if (b.m_OnEnableSent)
					{
						b.m_OnEnableSent = false;
						Send(b, "OnDisable");
					}
				if (go.m_Transform.m_Parent != null) go.m_Transform.m_Parent.m_Children.Remove(go.m_Transform);
				Kill(go);
			}
			else if (c is Transform)
				Debug.LogError("Can't destroy Transform component of '" + c.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead. Destroying the transform component is not allowed.");
			else if (c != null)
			{
				Behaviour b = c as Behaviour;
				if (b != null && b.m_OnEnableSent)
				{
					b.m_OnEnableSent = false;
					Send(b, "OnDisable");
				}
				Kill(c);
				if (c.m_GameObject != null) c.m_GameObject.m_Components.Remove(c);
			}
			else
			{
				if (o is ScriptableObject)
				{
					Send(o, "OnDisable");
					Send(o, "OnDestroy");
				}
				Unregister(o);
			}
		}

		static void Kill(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
				Kill(c);
			foreach (Transform t in go.m_Transform.m_Children.ToArray())
				Kill(t.m_GameObject);
			Unregister(go);
		}

		static void Kill(Component c)
		{
			Behaviour b = c as Behaviour;
			if (b != null)
			{
				if (b.m_Awoken) Send(b, "OnDestroy");
				s_Behaviours.Remove(b);
				if (b is MonoBehaviour) StopCoroutines((MonoBehaviour)b, null, null);
			}
			Unregister(c);
		}

		static void Unregister(Object o)
		{
			o.m_Destroyed = true;
			s_Objects.Remove(o);
		}

		internal static AsyncOperation LoadLevel(string name)
		{
			AsyncOperation op = new AsyncOperation { m_Level = name };
			s_LevelLoads.Add(op);
			return op;
		}

		// a level load ends every root object not kept by DontDestroyOnLoad, then brings in the level's file if there is one
		static void LoadLevels()
		{
			foreach (AsyncOperation op in s_LevelLoads.ToArray())
			{
				if (!op.allowSceneActivation)
				{
					op.m_Progress = 0.9f;
					continue;
				}
				s_LevelLoads.Remove(op);
				foreach (Object o in s_Objects.ToArray())
				{
					GameObject go = o as GameObject;
					if (go != null && !go.m_IsAsset && !go.m_Destroyed && go.m_Transform.m_Parent == null && !Kept(go))
						DestroyNow(go);
				}
				Application.s_LoadedLevelName = op.m_Level;
				Time.s_LevelLoadTime = Time.time;
				AssetFiles.LoadLevel(op.m_Level);
				op.m_Progress = 1f;
				op.m_IsDone = true;
			}
		}

		static bool Kept(GameObject go)
		{
			if (go.m_DontDestroyOnLoad) return true;
			foreach (Transform t in go.m_Transform.m_Children)
				if (Kept(t.m_GameObject)) return true;
			return false;
		}

		internal static void Reset()
		{
			foreach (Object o in s_Objects.ToArray())
				if (o is GameObject && ((GameObject)o).m_Transform.m_Parent == null) DestroyNow(o);
			foreach (Object o in s_Objects.ToArray())
				DestroyNow(o);
			s_Objects.Clear();
			s_Behaviours.Clear();
			s_Coroutines.Clear();
			s_PendingDestroy.Clear();
			s_LevelLoads.Clear();
			s_QuitSent = false;
			AssetFiles.Clear();
			Time.time = Time.deltaTime = Time.fixedTime = Time.realtimeSinceStartup = Time.s_LevelLoadTime = 0f;
			Time.frameCount = 0;
			Time.timeScale = 1f;
			Time.fixedDeltaTime = 0.02f;
			Application.s_LoadedLevelName = "";
			Application.s_LogCallback = null;
			Engine.QuitRequested = false;
			Engine.OpenedUrl = null;
		}
	}
}
