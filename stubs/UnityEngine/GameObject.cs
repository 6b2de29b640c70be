// Stands in for the Unity engine: GameObject, a thing in the scene made of components.
// The rules for the scene, prefabs, Instantiate and Destroy are at the top of Object.cs.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		private readonly Transform m_transform;
		internal bool m_activeSelf = true;
		private string m_tag = "Untagged";

		/// <summary>A new, active GameObject with only a Transform, at the root of the scene.</summary>
		public GameObject(string name)
		{
			this.name = name;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_transform.m_awakened = true;
			m_components.Add(m_transform);
			Scene.Register(this);
		}

		public Transform transform { get { return m_transform; } }
		public int layer { get; set; }
		public string tag
		{
			get { return m_tag; }
			set { m_tag = value ?? "Untagged"; }
		}

		/// <summary>The Renderer (a MeshRenderer) on this GameObject, or null.</summary>
		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		/// <summary>Its own active flag, whatever its parents'.</summary>
		public bool activeSelf { get { return m_activeSelf; } }

		/// <summary>Active, and so are all its parents (and it is not destroyed).</summary>
		public bool activeInHierarchy
		{
			get
			{
				for (GameObject g = this; g != null; )
				{
					if (g.m_destroyed || g.m_beingDestroyed || !g.m_activeSelf) return false;
					Transform p = g.m_transform.m_parent;
					g = p == null ? null : p.m_gameObject;
				}
				return true;
			}
		}

		internal bool m_beingDestroyed;

		/// <summary>
		/// Activating runs Awake (the first time) and OnEnable on the components of this GameObject
		/// and of its children that thereby become active; deactivating runs OnDisable on them and
		/// stops their coroutines.
		/// </summary>
		public void SetActive(bool value)
		{
			if (m_destroyed || m_activeSelf == value) return;
			bool before = activeInHierarchy;
			m_activeSelf = value;
			if (activeInHierarchy != before) Scene.SyncHierarchy(this);
		}

		/// <summary>The first component of type T (or derived from it), or null.</summary>
		public T GetComponent<T>()
		{
			foreach (Component c in m_components)
				if (c is T && !c.m_destroyed) return (T)(object)c;
			return default(T);
		}

		/// <summary>
		/// Makes a T with its parameterless constructor and adds it. On a GameObject active in the
		/// hierarchy, its Awake and then (if enabled) OnEnable run at once; otherwise they wait until
		/// the GameObject becomes active.
		/// </summary>
		public T AddComponent<T>() where T : Component
		{
			if (m_destroyed)
			{
				Debug.LogError("AddComponent on a destroyed GameObject");
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(typeof(T)))
			{
				Debug.LogError("A GameObject already has a Transform");
				return null;
			}
			T c = (T)Activator.CreateInstance(typeof(T), true);
			c.m_gameObject = this;
			m_components.Add(c);
			Scene.SyncComponent(c);
			return c;
		}

		/// <summary>
		/// Calls the method of that name (private or public, no parameters) on every MonoBehaviour of
		/// this GameObject that has one, enabled or not; nothing happens on an inactive GameObject
		/// or when no component has it. The host sends OnMouseEnter and OnMouseExit this way.
		/// </summary>
		public void SendMessage(string methodName)
		{
			if (!activeInHierarchy) return;
			foreach (Component c in m_components.ToArray())
				if (!c.m_destroyed && c is MonoBehaviour) Scene.Call(c, methodName);
		}
	}
}
