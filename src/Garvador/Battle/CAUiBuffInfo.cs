/*
 * A floating tooltip panel that lists buffs as CAUiBuff rows. Start stores the instance in the
 * static me field, which HUD icons use, and hides the panel. Setup destroys the old rows and
 * builds one row per distinct BuffConfig. Repeats of a config stack into its existing row, except
 * type "Burn", which always gets a new row. Setup can move the panel to the mouse and then shows
 * it, while Update forces a layout pass every frame so the panel follows its rows' sizes.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Garvador;
using Garvador.System;
using UnityEngine;
using UnityEngine.Networking;
using Random = UnityEngine.Random;
using UnityEngine.UI;

namespace Garvador.Battle
{
	public class CAUiBuffInfo : MonoBehaviour
	{
		/// <summary>
		/// Assigned in Start and read directly by callers, so it is null until Start has run.
		/// </summary>
		public static CAUiBuffInfo me;

		public GameObject goRefBuff;

		private RectTransform rectTransform;
		private ContentSizeFitter contentSizeFitter;
		private VerticalLayoutGroup layoutGroup;

		/// <summary>
		/// Holds the caller's list reference rather than a copy.
		/// </summary>
		private List<UnitBuff> listBuffs = new List<UnitBuff>();

		private List<CAUiBuff> listUiBuffs = new List<CAUiBuff>();

		void Start()
		{
			me = this;
			this.rectTransform = this.gameObject.GetComponent<RectTransform>();
			this.contentSizeFitter = this.gameObject.GetComponent<ContentSizeFitter>();
			this.layoutGroup = this.gameObject.GetComponent<VerticalLayoutGroup>();
			this.gameObject.SetActive(false);
		}

		//This function is called once per frame.
		void Update()
		{
			Canvas.ForceUpdateCanvases ();
			LayoutGroup layaut = this.gameObject.GetComponent<LayoutGroup>();
			layaut.CalculateLayoutInputHorizontal();
			layaut.CalculateLayoutInputVertical();
			layaut.SetLayoutHorizontal();
			LayoutRebuilder.ForceRebuildLayoutImmediate (layaut.transform as RectTransform);
		}

		/// <summary>
		/// Linear search by reference equality on the config. Returns the first matching row, or
		/// null.
		/// </summary>
		private CAUiBuff GetBuffByConfig(BuffConfig _cfg)
		{
			foreach (CAUiBuff buff in this.listUiBuffs)
			{
				if (buff.buffConfig == _cfg)
				{
					return buff;
				}
			}

			return null;
		}

		private void PushBuff(UnitBuff _buff)
		{
			CAUiBuff uiBuff = this.GetBuffByConfig(_buff.config);
			// The found row has the same config as the new buff, so this type check amounts to
			// checking the new buff's type.
			if (null == uiBuff || uiBuff.buffConfig.type == "Burn")
			{
				GameObject goBuff = Instantiate(this.goRefBuff);
				goBuff.SetActive(true);
				goBuff.transform.SetParent(this.transform);
				goBuff.transform.localEulerAngles = Vector3.zero;
				goBuff.transform.localScale = Vector3.one;
				goBuff.transform.localPosition = Vector3.zero;

				uiBuff = goBuff.GetComponent<CAUiBuff>();
				uiBuff.Init(_buff);
				this.listUiBuffs.Add(uiBuff);
			}
			else
			{
				uiBuff.PushUnitBuff(_buff);
			}
		}

		public void Setup(List<UnitBuff> _listBuffs, bool setpPos = true)
		{
			this.listBuffs = _listBuffs;

			// A null or empty list hides the panel and returns before the old rows are destroyed.
			// Those rows remain as children until the next non-empty Setup.
			if (_listBuffs == null || _listBuffs.Count == 0)
			{
				this.gameObject.SetActive(false);
				return;
			}

			for(int i=0; i<this.listUiBuffs.Count; i++)
			{
				// Destroy takes effect at the end of the frame. The list is cleared right after,
				// so no stale row can match GetBuffByConfig.
				Destroy(this.listUiBuffs[i].gameObject);
			}

			this.listUiBuffs.Clear();
			foreach (UnitBuff buff in this.listBuffs)
			{
				this.PushBuff(buff);
			}

			if (setpPos)
			{
				// Converts the mouse position at depth 10 through the main camera, then forces z
				// to 10 in world space.
				Vector3 screenPosition = Input.mousePosition;
				screenPosition.z = 10;

				Vector3 pos = TorroRen.me.cameraMain.uCamera.ScreenToWorldPoint(screenPosition);
				pos.z = 10;

				this.rectTransform.position = pos;

			}

			LayoutRebuilder.ForceRebuildLayoutImmediate(this.rectTransform);
			this.gameObject.SetActive(true);
		}



	}

}
