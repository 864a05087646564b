// Stand-in for Unity's UI module (UnityEngine.UI), written from the game's calls: the base of everything drawn on a
// canvas. It keeps the state set on it and draws nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		private static Material s_DefaultUI;

		[SerializeField] protected Material m_Material;

		[SerializeField] private Color m_Color = Color.white;

		[SerializeField] private bool m_RaycastTarget = true;

		[System.NonSerialized] private RectTransform m_RectTransform;

		public virtual Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		public virtual bool raycastTarget
		{
			get { return m_RaycastTarget; }
			set { m_RaycastTarget = value; }
		}

		// The shared default UI material stands in when none is set, as in Unity.
		public virtual Material defaultMaterial
		{
			get
			{
				if (s_DefaultUI == null)
					s_DefaultUI = new Material(Shader.Find("UI/Default"));
				return s_DefaultUI;
			}
		}

		public virtual Material material
		{
			get { return m_Material != null ? m_Material : defaultMaterial; }
			set { m_Material = value; }
		}

		public RectTransform rectTransform
		{
			get
			{
				if (m_RectTransform == null)
					m_RectTransform = GetComponent<RectTransform>();
				return m_RectTransform;
			}
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}
}
