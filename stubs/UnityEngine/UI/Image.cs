// Stand-in for Unity's UI module (UnityEngine.UI), written from the game's calls: an image that keeps its sprite
// and fill and draws nothing.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		[SerializeField] private Sprite m_Sprite;

		[SerializeField] private float m_FillAmount = 1.0f;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		public float fillAmount
		{
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp01(value); }
		}
	}
}
