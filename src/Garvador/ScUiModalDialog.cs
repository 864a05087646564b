using System;
using Garvador.System;
using UnityEngine;
using UnityEngine.UI;

namespace Garvador
{
	/// <summary>
	/// Modal question with one or two buttons. Only one dialog exists at a time; it is kept in a
	/// static field and reused until its scene destroys it.
	/// </summary>
	public class ScUiModalDialog : MonoBehaviour
	{
		static ScUiModalDialog me;

		[SerializeField] Text text;
		[SerializeField] Button yes;
		[SerializeField] Button no;
		[SerializeField] Text yesText;
		[SerializeField] Text noText;

		/// <summary>
		/// Creates the dialog under parent, or moves the existing one there, on top of its
		/// siblings. It stays hidden until Show.
		/// </summary>
		public static ScUiModalDialog Init(Transform parent)
		{
			if (me == null)
			{
				GameObject go = Res.Instance().InstPref("ui/modalDialog", Vector3.zero, parent);
				go.transform.localPosition = Vector3.zero;
				me = go.GetComponent<ScUiModalDialog>();
				me.gameObject.SetActive(false);
			}
			else
			{
				me.transform.SetParent(parent, false);
			}
			me.transform.SetAsLastSibling();
			return me;
		}

		/// <summary>
		/// An empty "no" label shows only the "yes" button. Each button hides the dialog first and
		/// then runs its callback, so a callback may show the dialog again.
		/// </summary>
		public void Show(string text, string yes, string no, Action onYes, Action onNo = null)
		{
			this.text.text = text;

			yesText.text = yes;
			this.yes.onClick.RemoveAllListeners();
			this.yes.onClick.AddListener(() => Close(onYes));

			noText.text = no;
			this.no.onClick.RemoveAllListeners();
			this.no.onClick.AddListener(() => Close(onNo));
			this.no.gameObject.SetActive(!string.IsNullOrEmpty(no));

			gameObject.SetActive(true);
		}

		void Close(Action callback)
		{
			Hide();
			if (callback != null)
			{
				callback();
			}
		}

		/// <summary>
		/// Does nothing when no dialog exists or it is already hidden.
		/// </summary>
		public static void Hide()
		{
			if (me != null)
			{
				me.gameObject.SetActive(false);
			}
		}
	}
}
