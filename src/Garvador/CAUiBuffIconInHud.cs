/*
 * A HUD icon for one buff that drives the shared CAUiBuffInfo tooltip. Setup resets the list to
 * this single buff and loads its icon sprite by name. Pointer enter fills and shows the tooltip,
 * and pointer exit hides it.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Garvador;
using Garvador.System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using Random = UnityEngine.Random;
using UnityEngine.UI;
using Garvador.Battle;


namespace Garvador
{
	public class CAUiBuffIconInHud : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		public Battle.UnitBuff buff = null;
		public List<Garvador.Battle.UnitBuff> listBuffs = new List<Battle.UnitBuff>();

		public void Setup(Battle.UnitBuff _buff)
		{
			this.buff = _buff;
			this.listBuffs.Clear();
			this.listBuffs.Add(_buff);

			string icon = _buff.config.icon;
			// A null or empty icon name hides the whole icon, so it gets no pointer events and
			// opens no tooltip.
			if (icon != null && icon != string.Empty)
			{
				this.GetComponent<Image>().sprite = Res.Instance().GetSprite("ui/buffs/buff_icon_" + _buff.config.icon);
			}
			else
			{
				this.gameObject.SetActive(false);
			}
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			// Depends on CAUiBuffInfo.me having been set in its Start. The list passed here always
			// holds one buff, so Setup positions the panel at the mouse and leaves it active.
			Battle.CAUiBuffInfo.me.gameObject.SetActive(true);
			Battle.CAUiBuffInfo.me.Setup(this.listBuffs);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			Battle.CAUiBuffInfo.me.gameObject.SetActive(false);
		}
	}
}
