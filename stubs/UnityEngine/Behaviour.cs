// Stands in for the Unity engine: Behaviour, a component that can be enabled and disabled.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		private bool m_enabled = true;

		/// <summary>Changing it on an active, awakened component calls OnEnable or OnDisable.</summary>
		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value) return;
				m_enabled = value;
				Scene.SyncComponent(this);
			}
		}

		internal override bool IsEnabledSelf { get { return m_enabled; } }
	}
}
