using Garvador.System;
using UnityEngine;
using UnityEngine.UI;

namespace Garvador
{
	/// <summary>
	/// Tutorial message window: the caption of a TutorialMsgConfig and one CATutorialSubMsg entry
	/// (picture and text) per sub message. The close button destroys it and calls onClose.
	/// </summary>
	public class ScTutorialMessage : MonoBehaviour
	{
		public delegate void DOnClose();

		[SerializeField] Text caption;
		[SerializeField] Transform content;
		[SerializeField] CATutorialSubMsg subMsgPrefab;
		[SerializeField] Button btnClose;

		DOnClose onClose;

		/// <summary>
		/// Opens the message under parent, posY above its centre (the battle HUD passes 50), and
		/// records sid as shown in the tutorial save at once. A message already shown opens again
		/// only with force (the encyclopedia), so callers that ask every frame get it once. A shown
		/// message or an unknown sid counts as closed at once, so onClose still runs.
		/// </summary>
		public static void Open(Transform parent, string sid, DOnClose onClose = null, float posY = 0f, bool force = false)
		{
			TutorialData td = TutorialData.Instance();
			TutorialMsgConfig config = Configs.TutorialMsg(sid);
			if (config == null || (!force && td.IsMsgShowed(sid)))
			{
				if (onClose != null)
				{
					onClose();
				}
				return;
			}

			if (!td.IsMsgShowed(sid))
			{
				td.data.showedMsg.Add(sid);
				td.Save(sid);
			}

			GameObject go = Res.Instance().InstPref("ui/tutorialMessage", Vector3.zero, parent);
			go.transform.localPosition = new Vector3(0f, posY, 0f);
			go.transform.SetAsLastSibling();
			go.GetComponent<ScTutorialMessage>().Show(config, onClose);
		}

		void Show(TutorialMsgConfig config, DOnClose onClose)
		{
			this.onClose = onClose;
			caption.text = LocKit.Get(config.caption).text;
			foreach (TuturialSubMsg subMsg in config.subMsg)
			{
				CATutorialSubMsg element = Instantiate(subMsgPrefab, content);
				element.image.sprite = Res.Instance().GetSprite(subMsg.sprite);
				element.text.text = LocKit.Get(subMsg.text).text;
			}
			btnClose.onClick.AddListener(Close);
		}

		void Close()
		{
			Destroy(gameObject);
			if (onClose != null)
			{
				onClose();
			}
		}
	}
}
