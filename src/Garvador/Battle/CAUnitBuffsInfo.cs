/*
 * Draws a centred row of buff icons above a unit. Init stores the unit and hides the background,
 * and it must run before UpdateInfo. UpdateInfo destroys the previous icons and then walks the
 * unit's buffs. It creates one CAUnitBuff per distinct buff type and hands each buff to the icon
 * for its type. Finally it spaces the icons one unit apart around the centre and stretches the
 * background to match their count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Garvador;
using Garvador.System;
using Garvador.Battle;


namespace Garvador.Battle
{
public class CAUnitBuffsInfo : MonoBehaviour
{
   

	public GameObject content;
    public GameObject back;

    Garvador.Battle.Unit unit;
    
    List<CAUnitBuff> listBuffs = new List<CAUnitBuff>();
    /// <summary>
    /// Maps each buff type to its icon within a single rebuild, so buffs of the same type share one
    /// icon. It is cleared together with listBuffs.
    /// </summary>
    Dictionary<string, CAUnitBuff> dictBuffType = new Dictionary<string, CAUnitBuff>();


    public void Init(Garvador.Battle.Unit _unit)
    {
        unit = _unit;
        back.SetActive(false);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
    public void Show()
    {
        gameObject.SetActive(true);
    }


    public void UpdateInfo()
    {
        // Чистка иконок
        for (int i = 0; i < listBuffs.Count; i++)
        {
            GameObject.Destroy(listBuffs[i].gameObject);
        }
        listBuffs.Clear();
        dictBuffType.Clear();
        // The background follows the raw buff count, including buffs that get no icon below
        // because their type is empty.
        back.SetActive(unit.buffs.Count > 0);
        for (int i = 0; i < unit.buffs.Count; i++ )
        {
            UnitBuff tmpBuff = unit.buffs[i];
            if(string.Empty == tmpBuff.config.type)
            {
                continue;
            }
            CAUnitBuff tmpBuffView;
            if(!dictBuffType.TryGetValue(tmpBuff.config.type, out tmpBuffView))
            {
                var icon = Res.Instance().InstPref("system/buffIcon");
                tmpBuffView = icon.GetComponent<CAUnitBuff>();
                tmpBuffView.Init(unit, tmpBuff.config.type);
                dictBuffType.Add(tmpBuff.config.type, tmpBuffView);
                tmpBuffView.transform.SetParent(content.transform);
                tmpBuffView.transform.localScale = Vector3.one;
                listBuffs.Add(tmpBuffView);
            }
            tmpBuffView.Add(tmpBuff);
        }
        float space = 1f;
        // Centres the row. With 3 icons the offset starts at -1, giving positions -1, 0 and 1.
        // With 2 icons it starts at -0.5, giving -0.5 and 0.5.
        float offset = -listBuffs.Count / 2f + 0.5f;
        // The background width grows by 0.19 per icon, so 3 icons give an x scale of 0.57.
        back.transform.localScale = new Vector3(0.19f * listBuffs.Count, 1f, 1f);
        for(int i=0; i < listBuffs.Count; ++i)
        {
            CAUnitBuff tmpBuff = listBuffs[i];
            tmpBuff.transform.localPosition = new Vector3(offset, 0f, 0f);
            offset += space;
        }
    }
}
}
