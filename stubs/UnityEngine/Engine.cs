// Part of a stand-in for the Unity engine, not Unity itself: the machinery behind the object model
// (messages, lifecycle, frame loop, coroutines, destruction, copying, scene loading). Internal;
// Host.cs is the public face for the host program and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Engine
	{
		internal static readonly List<GameObject> s_Objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		internal static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
		internal static readonly List<Object> s_DestroyQueue = new List<Object>();
		internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		internal static readonly List<Action> s_Scenes = new List<Action>();
		internal static readonly List<AsyncOperation> s_SceneOps = new List<AsyncOperation>();
		internal static int s_Defer, s_Frame;
		internal static float s_FixedTime;
		internal static bool s_Quit;
		static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();

		/// <summary>List.Remove by reference (Equals treats every destroyed object as null).</summary>
		internal static void RemoveRef<T>(List<T> list, T item) where T : class
		{
			int i = list.FindIndex(x => ReferenceEquals(x, item));
			if (i >= 0)
				list.RemoveAt(i);
		}

		internal static void Reset()
		{
			foreach (GameObject go in s_Objects.ToArray())
				if ((object)go.m_Transform.m_Parent == null)
					DestroyNow(go);
			s_Objects.Clear(); s_Behaviours.Clear(); s_StartQueue.Clear(); s_DestroyQueue.Clear();
			s_Coroutines.Clear(); s_Scenes.Clear(); s_SceneOps.Clear();
			s_Defer = s_Frame = 0; s_FixedTime = 0; s_Quit = false;
		}

		/// <summary>Active components of type T, in creation order of their GameObjects.</summary>
		internal static IEnumerable<T> Find<T>() where T : Object
		{
			return s_Objects.ToArray().Where(g => g.activeInHierarchy).SelectMany(g => g.m_Components.ToArray()).Where(c => !c.m_Destroyed).OfType<T>();
		}

		#region Messages
		/// <summary>The message method on the class or its bases (private too), or null.</summary>
		static MethodInfo Method(Type type, string name, Type[] args)
		{
			var key = (type, name, args.Length);
			MethodInfo m;
			if (s_Methods.TryGetValue(key, out m))
				return m;
			for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
			return s_Methods[key] = m;
		}

		/// <summary>Calls the message if the class has it; an IEnumerator result runs as a coroutine;
		/// an exception is logged and swallowed.</summary>
		internal static bool Send(MonoBehaviour b, string name, params object[] args)
		{
			MethodInfo m = Method(b.GetType(), name, args.Length == 0 ? Type.EmptyTypes : args.Select(a => a.GetType()).ToArray());
			if (m == null)
				return false;
			Invoke(() =>
			{
				IEnumerator routine = m.Invoke(b, args) as IEnumerator;
				if (routine != null)
					b.StartCoroutine(routine);
			});
			return true;
		}

		internal static void Invoke(Action action)
		{
			try { action(); }
			catch (Exception e) { Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e); }
		}

		/// <summary>OnLevelWasLoaded(int), else OnLevelWasLoaded(), to every component on an active object.</summary>
		internal static void Broadcast(string name, object arg)
		{
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
				if (b.m_Awoken && !b.m_Destroyed && b.m_GameObject.activeInHierarchy && !Send(b, name, arg) && name == "OnLevelWasLoaded")
					Send(b, name);
		}
		#endregion

		#region Lifecycle
		/// <summary>Brings the components of the object (and its subtree) in line with its state:
		/// Awake once active, OnEnable/OnDisable as active-and-enabled changes, coroutines stop when
		/// inactive. Held back while a scene is being built.</summary>
		internal static void Refresh(GameObject go, bool recursive)
		{
			if (s_Defer > 0 || go.m_Destroyed)
				return;
			foreach (Component c in go.m_Components.ToArray())
				RefreshComponent(c);
			if (recursive)
				foreach (Transform child in go.m_Transform.m_Children.ToArray())
					Refresh(child.m_GameObject, true);
		}

		internal static void RefreshComponent(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if ((object)b == null || s_Defer > 0 || b.m_Destroyed)
				return;
			if (!b.m_Awoken && b.m_GameObject.activeInHierarchy)
			{
				b.m_Awoken = true;
				Send(b, "Awake");
			}
			bool on = b.enabled && b.m_GameObject.activeInHierarchy && !b.m_Destroyed;
			if (on && !b.m_OnEnabled)
			{
				b.m_OnEnabled = true;
				if (!b.m_Started)
					s_StartQueue.Add(b);
				Send(b, "OnEnable");
			}
			else if (!on && b.m_OnEnabled)
			{
				b.m_OnEnabled = false;
				Send(b, "OnDisable");
			}
			if (!b.m_GameObject.activeInHierarchy)
				b.StopAllCoroutines();
		}

		/// <summary>Runs the builder with Awake held back, then wakes everything it made.</summary>
		internal static void Build(Action builder)
		{
			s_Defer++;
			try { builder(); }
			finally { s_Defer--; }
			if (s_Defer == 0)
				foreach (GameObject go in s_Objects.ToArray())
					if ((object)go.m_Transform.m_Parent == null)
						Refresh(go, true);
		}

		static bool Live(MonoBehaviour b) { return b.m_Started && b.m_OnEnabled && !b.m_PendingDestroy && !b.m_Destroyed; }

		internal static void Step(float dt)
		{
			s_Frame++;
			Time.Advance(dt);
			Input.NextFrame();
			SceneManagement.SceneManager.Progress();
			RunStarts();
			s_FixedTime += Time.deltaTime;
			while (s_FixedTime >= Time.fixedDeltaTime && Time.timeScale > 0)
			{
				s_FixedTime -= Time.fixedDeltaTime;
				foreach (MonoBehaviour b in s_Behaviours.ToArray())
					if (Live(b)) Send(b, "FixedUpdate");
			}
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
				if (Live(b)) Send(b, "Update");
			RunStarts();
			foreach (Coroutine c in s_Coroutines.ToArray())
				if (!c.m_Done && Ready(c))
					Advance(c);
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
				if (Live(b)) Send(b, "LateUpdate");
			Canvas.FollowCamera();
			FlushDestroy();
		}

		/// <summary>Whether the object or one above it waits to be destroyed (no Start then).</summary>
		static bool Dying(GameObject go)
		{
			for (Transform t = go.m_Transform; (object)t != null; t = t.m_Parent)
				if (t.m_GameObject.m_PendingDestroy)
					return true;
			return false;
		}

		/// <summary>Start for every component enabled since, before its first Update.</summary>
		static void RunStarts()
		{
			while (s_StartQueue.Count > 0)
			{
				MonoBehaviour[] list = s_StartQueue.ToArray();
				s_StartQueue.Clear();
				foreach (MonoBehaviour b in list)
					if (!b.m_Started && b.m_OnEnabled && !b.m_PendingDestroy && !b.m_Destroyed && !Dying(b.m_GameObject))
					{
						b.m_Started = true;
						Send(b, "Start");
					}
			}
		}
		#endregion

		#region Destruction
		internal static void FlushDestroy()
		{
			while (s_DestroyQueue.Count > 0)
			{
				Object[] list = s_DestroyQueue.ToArray();
				s_DestroyQueue.Clear();
				foreach (Object o in list)
					DestroyNow(o);
			}
		}

		/// <summary>OnDisable for the enabled ones, then OnDestroy for the awoken ones, then gone.</summary>
		internal static void DestroyNow(Object o)
		{
			if (o.m_Destroyed)
				return;
			GameObject go = o as GameObject;
			Component comp = o as Component;
			List<GameObject> gos = (object)go != null ? go.Subtree(true).ToList() : new List<GameObject>();
			List<Component> comps = (object)go != null ? gos.SelectMany(g => g.m_Components).ToList() : (object)comp != null ? new List<Component> { comp } : new List<Component>();
			foreach (MonoBehaviour b in comps.OfType<MonoBehaviour>())
				if (b.m_OnEnabled) { b.m_OnEnabled = false; Send(b, "OnDisable"); }
			foreach (MonoBehaviour b in comps.OfType<MonoBehaviour>())
			{
				b.StopAllCoroutines();
				if (b.m_Awoken) Send(b, "OnDestroy");
				RemoveRef(s_Behaviours, b);
			}
			foreach (Component c in comps)
				c.m_Destroyed = true;
			foreach (GameObject g in gos)
			{
				g.m_Destroyed = true;
				RemoveRef(s_Objects, g);
			}
			if ((object)go != null && (object)go.m_Transform.m_Parent != null)
				RemoveRef(go.m_Transform.m_Parent.m_Children, go.m_Transform);
			if ((object)comp != null && (object)go == null)
				RemoveRef(comp.m_GameObject.m_Components, comp);
			o.m_Destroyed = true;
		}
		#endregion

		#region Coroutines
		internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine { m_Owner = owner, m_Routine = routine };
			owner.m_Coroutines.Add(c);
			s_Coroutines.Add(c);
			Advance(c);
			return c;
		}

		internal static void StopRoutine(Coroutine c)
		{
			c.m_Done = true;
			c.m_Owner.m_Coroutines.Remove(c);
			s_Coroutines.Remove(c);
		}

		/// <summary>Whether the wait the coroutine yielded last (in an earlier frame) is over.</summary>
		static bool Ready(Coroutine c)
		{
			if (c.m_Frame >= s_Frame || c.m_Wait is Coroutine || !c.m_Owner.m_GameObject.activeInHierarchy)
				return false;
			if (c.m_Wait is WaitForSeconds)
				return Time.time >= c.m_Until;
			IEngineWait w = c.m_Wait as IEngineWait;
			return w == null || !w.keepWaiting;
		}

		/// <summary>Runs the coroutine to its next yield; a yielded IEnumerator or Coroutine is waited
		/// for (the wait ends the moment it finishes); an exception ends the coroutine.</summary>
		static void Advance(Coroutine c)
		{
			while (!c.m_Done)
			{
				bool more = false;
				Invoke(() => more = c.m_Routine.MoveNext());
				if (c.m_Done)
					return;
				if (!more)
				{
					StopRoutine(c);
					if (c.m_Waiter != null)
					{
						Coroutine w = c.m_Waiter;
						c.m_Waiter = null;
						w.m_Wait = null;
						Advance(w);
					}
					return;
				}
				object y = c.m_Routine.Current;
				c.m_Wait = y;
				c.m_Frame = s_Frame;
				if (y is WaitForSeconds)
					c.m_Until = Time.time + ((WaitForSeconds)y).m_Seconds;
				Coroutine child = y is IEnumerator ? StartRoutine(c.m_Owner, (IEnumerator)y) : y as Coroutine;
				if (child == null)
					return;
				if (!child.m_Done)
				{
					child.m_Waiter = c;
					c.m_Wait = child;
					return;
				}
			}
		}
		#endregion

		#region Copying
		/// <summary>Instantiate: copies the hierarchy with its components' serialized fields;
		/// references to objects inside the copy point into the copy.</summary>
		internal static Object Clone(Object original)
		{
			GameObject src = original as GameObject ?? (original is Component ? ((Component)original).m_GameObject : null);
			if ((object)src == null)
				return original.ShallowCopy();
			Dictionary<object, object> map = new Dictionary<object, object>();
			List<Component> comps = new List<Component>();
			GameObject copy = CopyObject(src, null, map, comps);
			copy.m_Name = src.m_Name + "(Clone)";
			foreach (Component c in comps)
				CopyFields(map[c], c, c.GetType(), map, 0);
			Refresh(copy, true);
			return (Object)map[original];
		}

		static GameObject CopyObject(GameObject src, Transform parent, Dictionary<object, object> map, List<Component> comps)
		{
			GameObject go = new GameObject(src.m_Name) { m_ActiveSelf = src.m_ActiveSelf };
			if (src.m_Transform is RectTransform)
				go.m_Transform.ToRectTransform();
			go.m_Transform.m_Parent = parent;
			if ((object)parent != null)
				parent.m_Children.Add(go.m_Transform);
			map[src] = go;
			foreach (Component c in src.m_Components)
			{
				if (c.m_Destroyed)
					continue;
				Component n = c is Transform ? go.m_Transform : (Component)Activator.CreateInstance(c.GetType(), true);
				if (!(c is Transform))
				{
					n.m_GameObject = go;
					go.m_Components.Add(n);
					if (n is MonoBehaviour)
						s_Behaviours.Add((MonoBehaviour)n);
				}
				map[c] = n;
				comps.Add(c);
			}
			foreach (Transform child in src.m_Transform.m_Children)
				CopyObject(child.m_GameObject, go.m_Transform, map, comps);
			return go;
		}

		/// <summary>Fields Unity serializes: public or [SerializeField], not static, readonly or
		/// [NonSerialized], of a type Unity can store.</summary>
		static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsNotSerialized && Storable(f.FieldType, true))
						yield return f;
		}

		static bool Storable(Type t, bool allowCollection)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			if (allowCollection && t.IsArray && t.GetArrayRank() == 1)
				return Storable(t.GetElementType(), false);
			if (allowCollection && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return Storable(t.GetGenericArguments()[0], false);
			if (t.IsValueType)
				return t.Namespace == "UnityEngine" || t.IsDefined(typeof(SerializableAttribute), false);
			return t.IsClass && !t.IsAbstract && !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t);
		}

		static void CopyFields(object to, object from, Type type, Dictionary<object, object> map, int depth)
		{
			foreach (FieldInfo f in SerializedFields(type))
				f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
		}

		/// <summary>As Unity's loading does: serialized arrays, lists, strings and serializable
		/// classes left null are made empty.</summary>
		internal static void FillDefaults(object o, int depth)
		{
			foreach (FieldInfo f in SerializedFields(o.GetType()))
			{
				Type t = f.FieldType;
				if (f.GetValue(o) != null || typeof(Object).IsAssignableFrom(t) || depth > 7)
					continue;
				object v = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0)
					: t.IsClass && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : null;
				if (v == null)
					continue;
				if (!t.IsArray && !(v is string) && !(v is IList))
					FillDefaults(v, depth + 1);
				f.SetValue(o, v);
			}
		}

		static object CopyValue(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum)
				return v;
			object mapped;
			if (v is Object)
				return map.TryGetValue(v, out mapped) ? mapped : v;
			if (depth > 7)
				return null;
			Type t = v.GetType();
			if (t.IsArray)
			{
				Array a = (Array)v, n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
					n.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return n;
			}
			if (v is IList && t.IsGenericType)
			{
				IList n = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v)
					n.Add(CopyValue(e, map, depth + 1));
				return n;
			}
			if (t.IsValueType && t.Namespace == "UnityEngine")
				return v;
			object copy = t.IsValueType ? Activator.CreateInstance(t) : (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : System.Runtime.Serialization.FormatterServices.GetUninitializedObject(t));
			CopyFields(copy, v, t, map, depth + 1);
			return copy;
		}
		#endregion

		#region Scenes
		/// <summary>Replaces the scene: everything not kept (DontDestroyOnLoad) or an asset goes, the
		/// build index's builder makes the new one, then OnLevelWasLoaded if asked.</summary>
		internal static void LoadScene(int index, bool notify)
		{
			foreach (GameObject go in s_Objects.ToArray())
				if (!go.m_Destroyed && (object)go.m_Transform.m_Parent == null && !go.m_Persistent && !go.m_Asset)
					DestroyNow(go);
			Build(s_Scenes[index]);
			if (notify)
				Broadcast("OnLevelWasLoaded", index);
		}
		#endregion
	}
}
