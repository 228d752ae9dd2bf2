// Part of a stand-in for the Unity engine, not Unity itself: the object model (Object with Unity's
// null, GameObject, Component, Behaviour, MonoBehaviour) and the inspector attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's object model on plain C# objects: a destroyed object compares equal to null
	/// through the overloaded operators, Destroy only marks the object and queues it with Engine,
	/// and each GameObject keeps its components in a list that starts with its Transform.
	/// </summary>
	public class Object
	{
		internal bool m_Destroyed, m_PendingDestroy;
		internal string m_Name = "";

		public string name
		{
			get { Component c = this as Component; return (object)c != null && (object)c.m_GameObject != null ? c.m_GameObject.m_Name : m_Name; }
			set { Component c = this as Component; if ((object)c != null && (object)c.m_GameObject != null) c.m_GameObject.m_Name = value; else m_Name = value; }
		}

		static bool IsNull(Object o) { return (object)o == null || o.m_Destroyed; }
		public static bool operator ==(Object x, Object y) { bool xn = IsNull(x), yn = IsNull(y); return xn || yn ? xn && yn : ReferenceEquals(x, y); }
		public static bool operator !=(Object x, Object y) { return !(x == y); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object other) { return (other == null || other is Object) && this == (Object)other; }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return m_Destroyed ? "null" : name + " (" + GetType().FullName + ")"; }
		internal Object ShallowCopy() { Object o = (Object)MemberwiseClone(); o.m_Destroyed = o.m_PendingDestroy = false; return o; }

		/// <summary>Destroys the object at the end of the frame (OnDisable, then OnDestroy).</summary>
		public static void Destroy(Object obj)
		{
			if (IsNull(obj) || obj.m_PendingDestroy)
				return;
			if (obj is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
			obj.m_PendingDestroy = true;
			Engine.s_DestroyQueue.Add(obj);
		}

		/// <summary>Keeps a root GameObject (or the root a component sits on) through scene loads.</summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
			if (IsNull(go))
				return;
			if ((object)go.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
			go.m_Persistent = true;
		}

		/// <summary>The first component of type T on an active GameObject, or null.</summary>
		public static T FindObjectOfType<T>() where T : Object { return Engine.Find<T>().FirstOrDefault(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return Engine.Find<T>().ToArray(); }

		/// <summary>Copies the object; a GameObject or component brings its whole hierarchy along.</summary>
		public static T Instantiate<T>(T original) where T : Object
		{
			if (IsNull(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			return (T)Engine.Clone(original);
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true, m_Persistent, m_Asset;

		public GameObject(string name)
		{
			m_Name = name;
			m_Transform = new Transform { m_GameObject = this };
			m_Components.Add(m_Transform);
			Engine.s_Objects.Add(this);
		}

		public Transform transform { get { return m_Transform; } }
		public bool activeSelf { get { return m_ActiveSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				if (m_Destroyed)
					return false;
				Transform t = m_Transform;
				for (; ; t = t.m_Parent)
				{
					if (!t.m_GameObject.m_ActiveSelf)
						return false;
					if ((object)t.m_Parent == null)
						return !t.m_GameObject.m_Asset;
				}
			}
		}
		/// <summary>The root of the hierarchy this object belongs to.</summary>
		internal GameObject root { get { Transform t = m_Transform; while ((object)t.m_Parent != null) t = t.m_Parent; return t.m_GameObject; } }

		/// <summary>Runs OnEnable/OnDisable (and a first Awake) on the subtree at once.</summary>
		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value)
				return;
			m_ActiveSelf = value;
			Engine.Refresh(this, true);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		/// <summary>Adds required components first; Awake and OnEnable run at once on an active object.</summary>
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type need in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (need != null && !need.IsAbstract && !need.IsInterface && GetComponent(need) == null)
						AddComponent(need);
			if (typeof(Transform).IsAssignableFrom(type))
				return type == typeof(RectTransform) && !(m_Transform is RectTransform) ? m_Transform.ToRectTransform() : null;
			Component c = (Component)Activator.CreateInstance(type, true);
			Engine.FillDefaults(c, 0);
			c.m_GameObject = this;
			m_Components.Add(c);
			if (c is MonoBehaviour)
				Engine.s_Behaviours.Add((MonoBehaviour)c);
			Engine.RefreshComponent(c);
			return c;
		}

		internal Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && type.IsInstanceOfType(c))
					return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public T[] GetComponents<T>() { return m_Components.Where(c => !c.m_Destroyed).OfType<T>().ToArray(); }

		/// <summary>This object and its descendants, depth first; inactive ones only when asked.</summary>
		internal IEnumerable<GameObject> Subtree(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
				yield break;
			yield return this;
			foreach (Transform child in m_Transform.m_Children.ToArray())
				foreach (GameObject g in child.m_GameObject.Subtree(includeInactive))
					yield return g;
		}
		internal IEnumerable<Component> InChildren(Type type, bool includeInactive)
		{
			return Subtree(includeInactive).SelectMany(g => g.m_Components).Where(c => !c.m_Destroyed && type.IsInstanceOfType(c));
		}
	}

	public class Component : Object
	{
		internal GameObject m_GameObject;
		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject.m_Transform; } }
		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return (T)(object)m_GameObject.InChildren(typeof(T), false).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.InChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
		public Component[] GetComponentsInChildren(Type t, bool includeInactive) { return m_GameObject.InChildren(t, includeInactive).ToArray(); }
	}

	public class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;
		/// <summary>Setting it runs OnEnable/OnDisable at once.</summary>
		public bool enabled
		{
			get { return m_Enabled; }
			set { if (m_Enabled == value) return; m_Enabled = value; Engine.RefreshComponent(this); }
		}
		public bool isActiveAndEnabled { get { return m_Enabled && (object)m_GameObject != null && m_GameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken, m_Started, m_OnEnabled;
		internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

		/// <summary>Runs the routine at once up to its first yield; fails on an inactive object.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");
			if (!m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Engine.StartRoutine(this, routine);
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) Engine.StopRoutine(routine); }
		public void StopAllCoroutines() { foreach (Coroutine c in m_Coroutines.ToArray()) Engine.StopRoutine(c); }
	}

	#region Coroutine waits
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal Coroutine m_Waiter;
		internal bool m_Done;
		internal object m_Wait;
		internal int m_Frame;
		internal float m_Until;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	/// <summary>Anything a coroutine can yield to wait on: it resumes once keepWaiting is false.</summary>
	internal interface IEngineWait
	{
		bool keepWaiting { get; }
	}

	public class AsyncOperation : YieldInstruction, IEngineWait
	{
		internal bool m_Done;
		internal float m_Progress;
		internal int m_Scene = -1;
		public bool isDone { get { return m_Done; } }
		public float progress { get { return m_Progress; } }
		public bool allowSceneActivation { get; set; } = true;
		bool IEngineWait.keepWaiting { get { return !m_Done; } }
	}
	#endregion

	#region Attributes
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	/// <summary>
	/// The header text is discarded here, unlike Unity's HeaderAttribute, which keeps it in a
	/// public header field.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	/// <summary>
	/// The bounds are discarded here, unlike Unity's RangeAttribute, which keeps them in public min
	/// and max fields.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
	}
	#endregion
}
