// Stands in for the Unity engine: Component, a part of a GameObject.
namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;
		// Lifecycle: Awake has run; OnEnable has run without a later OnDisable; Start has run.
		internal bool m_awakened;
		internal bool m_live;
		internal bool m_started;

		public Transform transform { get { return m_gameObject == null ? null : m_gameObject.transform; } }
		public GameObject gameObject { get { return m_gameObject; } }

		/// <summary>The first component of type T (or derived from it) on this component's GameObject.</summary>
		public T GetComponent<T>()
		{
			return m_gameObject == null ? default(T) : m_gameObject.GetComponent<T>();
		}

		/// <summary>The name of the GameObject.</summary>
		internal override string GetName() { return m_gameObject == null ? null : m_gameObject.name; }
		internal override void SetName(string value) { if (m_gameObject != null) m_gameObject.name = value; }

		/// <summary>Whether the component counts as enabled (a Behaviour can be disabled).</summary>
		internal virtual bool IsEnabledSelf { get { return true; } }
	}
}
