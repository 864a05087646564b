// Stand-in for Unity's EventSystems module (UnityEngine.EventSystems), written from the game's calls: the base of every UI component.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake()
		{
		}

		protected virtual void OnEnable()
		{
		}

		protected virtual void Start()
		{
		}

		protected virtual void OnDisable()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		public virtual bool IsActive()
		{
			return enabled && gameObject.activeInHierarchy;
		}

		// Unity calls this when the RectTransform's size changes; nothing is laid out here, so nothing calls it.
		protected virtual void OnRectTransformDimensionsChange()
		{
		}
	}
}
