// Stands in for the Unity engine: Object, the base of everything that can be destroyed, with Instantiate and Destroy.
//
// The rules of this stand-in, for the game and for a host that builds a scene:
// - Every GameObject is in the one scene from the moment it is made (new GameObject, Instantiate)
//   until it is destroyed. There are no separate prefab assets: a "prefab" is an ordinary
//   GameObject that the host built. It is active unless the host deactivates it, and its
//   behaviours get their callbacks like any other. Instantiate gives a copy whose activeSelf equals
//   the original's, so the host keeps prefabs active (the game never activates the copies it makes).
// - PlayerLoop.RunFrame runs every behaviour of every GameObject that is active in the hierarchy.
// - Instantiate(gameObject) copies the whole hierarchy: the root copy is named "<name>(Clone)",
//   has no parent, and keeps activeSelf, tag, layer and the local position, rotation and scale.
//   Each component is a new instance of the same type (its constructor runs) and gets, as a prefab
//   copy does, the original's serialized fields: public instance fields that are neither readonly
//   nor [NonSerialized] (for the engine's own components, all of their state). References to
//   GameObjects and components inside the copied hierarchy point to the copies; arrays and
//   List<T>s are copied (their elements remapped the same way); other references are shared.
//   Private fields keep what the constructor gave them. Only then do the copies get Awake (and
//   OnEnable if enabled), parents before children, if the copy is active.
// - Instantiate of any other Object (a Mesh, a Material...) gives a member-by-member copy.
// - Destroy takes effect at the end of the current frame (or, between frames, at the end of the
//   next RunFrame); DestroyImmediate at once. A destroyed object compares equal to null and
//   converts to false.
using System;
using System.Threading;

namespace UnityEngine
{
	public class Object
	{
		private static int nextId;

		private int m_instanceId;
		private string m_name;
		internal bool m_destroyed;
		internal bool m_destroyPending;

		public Object()
		{
			m_instanceId = Interlocked.Increment(ref nextId);
		}

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName() { return m_name; }
		internal virtual void SetName(string value) { m_name = value; }

		/// <summary>True while the object has not been destroyed.</summary>
		internal bool IsAlive { get { return !m_destroyed; } }

		public static Object Instantiate(Object original)
		{
			return Scene.Instantiate(original, false, Vector3.zero, Quaternion.identity);
		}

		/// <summary>Instantiate, with the copy's world position and rotation set before its Awake.</summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Scene.Instantiate(original, true, position, rotation);
		}

		/// <summary>Destroys the object at the end of the frame.</summary>
		public static void Destroy(Object obj)
		{
			Scene.DestroyLater(obj);
		}

		/// <summary>Destroys the object at once.</summary>
		public static void DestroyImmediate(Object obj)
		{
			Scene.DestroyNow(obj);
		}

		/// <summary>A member-by-member copy for Instantiate, with its own identity and name + "(Clone)".</summary>
		internal virtual Object CloneObject()
		{
			Object copy = (Object)MemberwiseClone();
			copy.m_instanceId = Interlocked.Increment(ref nextId);
			copy.m_destroyed = false;
			copy.m_destroyPending = false;
			copy.m_name = m_name + "(Clone)";
			return copy;
		}

		public static implicit operator bool(Object exists)
		{
			return !ReferenceEquals(exists, null) && !exists.m_destroyed;
		}

		/// <summary>
		/// As in Unity: null and a destroyed object are equal; otherwise two objects are equal only
		/// when they are the same object.
		/// </summary>
		public static bool operator ==(Object x, Object y)
		{
			bool xNull = ReferenceEquals(x, null), yNull = ReferenceEquals(y, null);
			if (xNull && yNull) return true;
			if (yNull) return x.m_destroyed;
			if (xNull) return y.m_destroyed;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public override bool Equals(object other)
		{
			if (!ReferenceEquals(other, null) && !(other is Object)) return false;
			return this == (Object)other;
		}

		public override int GetHashCode()
		{
			return m_instanceId;
		}

		public override string ToString()
		{
			return (name ?? string.Empty) + " (" + GetType().FullName + ")";
		}
	}
}
