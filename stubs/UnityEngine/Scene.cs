// Stands in for the Unity engine: the scene's own bookkeeping (not a Unity API): the live
// GameObjects, the calls of the behaviours' methods, coroutines, Instantiate and Destroy.
// The rules are written at the top of Object.cs.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Scene
	{
		// Every GameObject made and not yet destroyed, in the order they were made (destroyed ones
		// are dropped lazily).
		private static readonly List<GameObject> objects = new List<GameObject>();
		private static bool hasDestroyed;
		private static readonly List<Object> pendingDestroy = new List<Object>();
		private static readonly List<Coroutine> coroutines = new List<Coroutine>();
		private static readonly object gate = new object();
		internal static int frame;
		internal static bool inFrame;

		internal static void Register(GameObject go)
		{
			lock (gate) objects.Add(go);
		}

		/// <summary>The live GameObjects, in the order they were made.</summary>
		internal static List<GameObject> LiveObjects()
		{
			lock (gate)
			{
				if (hasDestroyed)
				{
					objects.RemoveAll(g => g.m_destroyed);
					hasDestroyed = false;
				}
				return new List<GameObject>(objects);
			}
		}

		// ---- Calling the behaviours' methods ----

		private static readonly ConcurrentDictionary<(Type, string), MethodInfo> methods =
			new ConcurrentDictionary<(Type, string), MethodInfo>();

		/// <summary>The instance method of that name without parameters, private ones and base classes' included.</summary>
		private static MethodInfo Find(Type type, string name)
		{
			return methods.GetOrAdd((type, name), key =>
			{
				for (Type t = key.Item1; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == key.Item2 && m.GetParameters().Length == 0 && !m.IsGenericMethodDefinition)
							return m;
				}
				return null;
			});
		}

		/// <summary>Calls the method if the component's type has it; an exception in it is logged, as Unity does.</summary>
		internal static void Call(Component c, string name)
		{
			if (!(c is MonoBehaviour)) return;
			MethodInfo m = Find(c.GetType(), name);
			if (m == null) return;
			try
			{
				m.Invoke(c, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
		}

		// ---- Awake, OnEnable and OnDisable ----

		/// <summary>
		/// Brings the component in line with its GameObject: Awake the first time the GameObject is
		/// active in the hierarchy, then OnEnable or OnDisable when its live state changes.
		/// </summary>
		internal static void SyncComponent(Component c)
		{
			if (c.m_destroyed || c.m_gameObject == null) return;
			bool active = c.m_gameObject.activeInHierarchy;
			if (active && !c.m_awakened)
			{
				c.m_awakened = true;
				Call(c, "Awake");
				if (c.m_destroyed) return;
				active = c.m_gameObject.activeInHierarchy;
			}
			bool shouldBeLive = active && c.m_awakened && c.IsEnabledSelf;
			if (shouldBeLive && !c.m_live)
			{
				c.m_live = true;
				Call(c, "OnEnable");
			}
			else if (!shouldBeLive && c.m_live)
			{
				c.m_live = false;
				Call(c, "OnDisable");
			}
			if (!active) StopCoroutines(c);
		}

		/// <summary>SyncComponent for every component of the GameObject and its children, parents first.</summary>
		internal static void SyncHierarchy(GameObject go)
		{
			if (go.m_destroyed) return;
			foreach (Component c in go.m_components.ToArray())
				SyncComponent(c);
			foreach (Transform child in go.transform.m_children.ToArray())
				SyncHierarchy(child.m_gameObject);
		}

		// ---- Coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null)
			{
				Debug.LogError("StartCoroutine: the routine is null");
				return null;
			}
			if (owner.m_destroyed || owner.m_gameObject == null || !owner.m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine(owner, routine);
			co.lastStepFrame = frame;
			if (co.Step()) coroutines.Add(co);
			return co;
		}

		private static void StopCoroutines(Component c)
		{
			foreach (Coroutine co in coroutines)
				if (ReferenceEquals(co.owner, c)) co.done = true;
		}

		/// <summary>One step of every coroutine that has not stepped in this frame yet.</summary>
		private static void StepCoroutines()
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done || co.lastStepFrame >= frame) continue;
				if (co.owner.m_destroyed || !co.owner.m_gameObject.activeInHierarchy)
				{
					co.done = true;
					continue;
				}
				co.lastStepFrame = frame;
				co.Step();
			}
			coroutines.RemoveAll(co => co.done);
		}

		// ---- The frame ----

		internal static void RunFrame()
		{
			if (inFrame) throw new InvalidOperationException("PlayerLoop.RunFrame is already running");
			inFrame = true;
			try
			{
				frame++;
				List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
				foreach (GameObject go in LiveObjects())
				{
					if (!go.activeInHierarchy) continue;
					foreach (Component c in go.m_components)
					{
						MonoBehaviour b = c as MonoBehaviour;
						if (b != null) behaviours.Add(b);
					}
				}
				foreach (MonoBehaviour b in behaviours)
					if (b.m_live && !b.m_started)
					{
						b.m_started = true;
						// A Start that returns IEnumerator is invoked but its enumerator is
						// dropped in this stub, unlike Unity, which runs such a Start as a
						// coroutine.
						Call(b, "Start");
					}
				// No FixedUpdate phase runs in this stub, unlike Unity, which calls FixedUpdate on
				// its physics timestep before Update.
				Phase(behaviours, "Update");
				StepCoroutines();
				Phase(behaviours, "LateUpdate");
				// OnGUI is called once per frame here, whereas Unity may call it several times per
				// frame, once for each GUI event.
				Phase(behaviours, "OnGUI");
				ProcessPendingDestroys();
				Input.EndFrame();
			}
			finally
			{
				inFrame = false;
			}
		}

		private static void Phase(List<MonoBehaviour> behaviours, string name)
		{
			foreach (MonoBehaviour b in behaviours)
				if (b.m_live && b.m_started && !b.m_destroyed) Call(b, name);
		}

		// ---- Destroy ----

		internal static void DestroyLater(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.m_destroyed || obj.m_destroyPending) return;
			obj.m_destroyPending = true;
			lock (gate) pendingDestroy.Add(obj);
		}

		private static void ProcessPendingDestroys()
		{
			while (true)
			{
				Object[] batch;
				lock (gate)
				{
					if (pendingDestroy.Count == 0) return;
					batch = pendingDestroy.ToArray();
					pendingDestroy.Clear();
				}
				foreach (Object o in batch) DestroyNow(o);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.m_destroyed) return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				DestroyGameObject(go);
				return;
			}
			Component c = obj as Component;
			if (c != null)
			{
				if (c is Transform)
				{
					Debug.LogError("Can't destroy Transform component of '" + c.name + "'; destroy the GameObject instead");
					c.m_destroyPending = false;
					return;
				}
				DestroyComponent(c);
				return;
			}
			obj.m_destroyed = true;
		}

		private static void DestroyComponent(Component c)
		{
			if (c.m_live)
			{
				c.m_live = false;
				Call(c, "OnDisable");
			}
			StopCoroutines(c);
			if (c.m_awakened) Call(c, "OnDestroy");
			if (c.m_gameObject != null) c.m_gameObject.m_components.Remove(c);
			c.m_destroyed = true;
		}

		private static void DestroyGameObject(GameObject root)
		{
			List<GameObject> all = new List<GameObject>();
			Collect(root, all);
			foreach (GameObject g in all) g.m_beingDestroyed = true;
			foreach (GameObject g in all)
				foreach (Component c in g.m_components.ToArray())
					if (c.m_live)
					{
						c.m_live = false;
						Call(c, "OnDisable");
					}
			foreach (GameObject g in all)
			{
				foreach (Component c in g.m_components.ToArray())
				{
					if (c.m_destroyed) continue;
					StopCoroutines(c);
					if (c.m_awakened) Call(c, "OnDestroy");
					c.m_destroyed = true;
				}
				g.m_destroyed = true;
			}
			Transform t = root.transform;
			if (t.m_parent != null) t.m_parent.m_children.Remove(t);
			lock (gate) hasDestroyed = true;
		}

		private static void Collect(GameObject go, List<GameObject> into)
		{
			if (go.m_destroyed) return;
			into.Add(go);
			foreach (Transform child in go.transform.m_children)
				Collect(child.m_gameObject, into);
		}

		// ---- Instantiate ----

		internal static Object Instantiate(Object original, bool place, Vector3 position, Quaternion rotation)
		{
			if (ReferenceEquals(original, null) || original.m_destroyed)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject go = original as GameObject;
			Component comp = original as Component;
			if (go == null && comp == null) return original.CloneObject();
			GameObject source = go ?? comp.m_gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CopyHierarchy(source, null, map);
			foreach (KeyValuePair<Object, Object> kv in map)
			{
				Component from = kv.Key as Component;
				if (from != null && !(from is Transform)) CopyFields(from, (Component)kv.Value, map);
			}
			if (place)
			{
				copy.transform.localPosition = position;
				copy.transform.localRotation = rotation;
			}
			if (copy.activeInHierarchy) SyncHierarchy(copy);
			return go != null ? (Object)copy : map[comp];
		}

		private static GameObject CopyHierarchy(GameObject src, Transform parentCopy, Dictionary<Object, Object> map)
		{
			GameObject dst = new GameObject(parentCopy == null ? src.name + "(Clone)" : src.name);
			dst.m_activeSelf = src.m_activeSelf;
			dst.tag = src.tag;
			dst.layer = src.layer;
			Transform st = src.transform, dt = dst.transform;
			if (parentCopy != null)
			{
				dt.m_parent = parentCopy;
				parentCopy.m_children.Add(dt);
			}
			dt.localPosition = st.localPosition;
			dt.localRotation = st.localRotation;
			dt.localScale = st.localScale;
			map[src] = dst;
			map[st] = dt;
			foreach (Component c in src.m_components)
			{
				if (c is Transform || c.m_destroyed) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.m_gameObject = dst;
				dst.m_components.Add(n);
				map[c] = n;
			}
			foreach (Transform child in st.m_children)
				if (!child.m_gameObject.m_destroyed) CopyHierarchy(child.m_gameObject, dt, map);
			return dst;
		}

		private static readonly Assembly engine = typeof(Object).Assembly;

		private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != null && t != typeof(Component); t = t.BaseType)
			{
				bool engineType = t.Assembly == engine;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
#pragma warning disable SYSLIB0050 // [NonSerialized] is what Unity's serializer honours too
					// Fields of game types are copied only when they are public, writable and not
					// [NonSerialized], while Unity's Instantiate also copies private fields marked
					// [SerializeField].
					if (!engineType && (!f.IsPublic || f.IsInitOnly || f.IsNotSerialized)) continue;
#pragma warning restore SYSLIB0050
					if (f.IsLiteral) continue;
					f.SetValue(to, Remap(f.GetValue(from), map));
				}
			}
		}

		private static object Remap(object value, Dictionary<Object, Object> map)
		{
			if (value == null) return null;
			Object o = value as Object;
			if (!ReferenceEquals(o, null))
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Array array = value as Array;
			if (array != null)
			{
				Array copy = (Array)array.Clone();
				if (copy.Rank == 1 && !copy.GetType().GetElementType().IsValueType)
					for (int i = 0; i < copy.Length; i++)
						copy.SetValue(RemapElement(copy.GetValue(i), map), i);
				return copy;
			}
			Type type = value.GetType();
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value) list.Add(RemapElement(item, map));
				return list;
			}
			// Any other value is shared by reference between original and copy, whereas Unity
			// gives the copy its own instance of a [Serializable] class field.
			return value;
		}

		/// <summary>Remaps one element: GameObjects and components only, no further copying.</summary>
		private static object RemapElement(object value, Dictionary<Object, Object> map)
		{
			Object o = value as Object;
			Object mapped;
			if (!ReferenceEquals(o, null) && map.TryGetValue(o, out mapped)) return mapped;
			return value;
		}
	}
}
