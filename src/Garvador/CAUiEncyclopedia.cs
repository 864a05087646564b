/*
 * Keeps one encyclopedia panel, created from a prefab on demand, that lists one element per
 * tutorial message in the configs. Each element shows the localized "cap_" plus its sid. Pressing
 * an element hides the panel and opens that tutorial message: under the battle HUD when
 * Battle.TorroRen.me is set, otherwise under the panel's root.
 */
using Garvador.System;
using UnityEngine;
using UnityEngine.UI;

namespace Garvador
{
	public class CAUiEncyclopedia : MonoBehaviour
	{
		public static CAUiEncyclopedia me;

        public RectTransform content;

		void Awake()
        {
            // A newer panel replaces the old one: the previous object is destroyed and me points
            // to this instance.
            if (me)
            {
                Destroy(me.gameObject);
            }
            me = this;
        }

        public static CAUiEncyclopedia Create(Transform _parent)
		{
            // The instantiated prefab's own Awake assigns me, and that is the value returned here.
            if (me == null)
            {
                Transform transform = Garvador.System.Res.Instance().InstPref("ui/encyclopedia/panelEncyclopedia", Vector2.zero, _parent).transform;
                transform.localPosition = Vector2.zero;
                transform.SetAsLastSibling();
            }
            return me;
        }

        void Start()
        {
            var listTutorialMsg = Configs.Instance().listTutorialMsg;
            foreach (var msg in listTutorialMsg)
            {
                Add(msg.sid);
            }

            // The list is filled in Start and the panel then hides itself, so Show must be called
            // to display it.
            me.gameObject.SetActive(false);
        }

        void Add(string _sid)
        {
            GameObject obj = Garvador.System.Res.Instance().InstPref("ui/encyclopedia/encElement");
            CAUiEncyclopediaElement element = obj.GetComponent<CAUiEncyclopediaElement>();
            element.SetSid(_sid);
            // SetParent keeps the world transform by default, so scale and rotation are reset to
            // local identity afterwards.
            obj.transform.SetParent(content);
            obj.transform.localScale = Vector3.one;
            obj.transform.localEulerAngles = Vector3.zero;
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }

    public class CAUiEncyclopediaElement : MonoBehaviour
    {
        public Text text;
        public string sid = string.Empty;

        public void OnBtn()
        {
            CAUiEncyclopedia.me.Hide();

            if (Battle.TorroRen.me != null)
            {
                ScTutorialMessage.Open(Battle.CAUiHud.me.transform, sid, null, 50f, true);
            }
            else
            {
                ScTutorialMessage.Open(CAUiEncyclopedia.me.transform.root, sid);
            }
        }

        public void SetSid(string _sid)
        {
            sid = _sid;
            text.text = LocKit.Get("cap_"+_sid).text;
        }
    }
}
