// Stands in for the Unity engine: Renderer, the materials a GameObject is drawn with (nothing is drawn).
namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material[] m_materials = new Material[0];

		/// <summary>The first material; setting it leaves just that one.</summary>
		public Material sharedMaterial
		{
			get { return m_materials.Length > 0 ? m_materials[0] : null; }
			set { m_materials = new Material[] { value }; }
		}

		/// <summary>The materials, one per submesh; copied in and out.</summary>
		public Material[] sharedMaterials
		{
			get { return (Material[])m_materials.Clone(); }
			set { m_materials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}
	}
}
