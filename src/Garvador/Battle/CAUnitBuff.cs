/*
 * Holds one buff icon for a unit. Init turns a buff type string into a sprite path under ui/buffs/
 * and loads that sprite through Res onto the assigned SpriteRenderer. Add then collects every buff
 * that shares this icon, so a single icon can stand for several buffs of the same type.
 */
using System.Collections.Generic;
using UnityEngine;
using Garvador.System;

namespace Garvador.Battle
{
public class CAUnitBuff : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
    public Garvador.Battle.Unit unit;
    public List<Garvador.Battle.UnitBuff> listBuffs = new List<Garvador.Battle.UnitBuff>();


    public void Init(Garvador.Battle.Unit _unit, string _type)
    {
        unit = _unit;
        string spriteName = "ui/buffs/";
        switch(_type)
        {
            // The default label shares the "Buff" case, so any type string not listed here falls
            // back to the generic buff icon.
            default:
            case "Buff":
                spriteName += "buff_icon_buff";
                break;
            case "Debuff":
                spriteName += "buff_icon_debuff";
                break;
            case "Mark":
                spriteName += "buff_icon_mark";
                break;
            case "Burn":
                spriteName += "buff_icon_burn";
                break;
            case "Shield":
                spriteName += "buff_icon_shield";
                break;
            case "Stand":
                spriteName += "buff_icon_stand";
                break;
            case "Stun":
                spriteName += "buff_icon_skipturn";
                break;
            case "Insanity":
                spriteName += "buff_icon_stress";
                break;
            case "Inrage":
                spriteName += "buff_icon_inrage";
                break;
            case "Redirect":
                spriteName += "buff_icon_redirect_off";
                break;
        }
        // spriteRenderer must already be assigned on the prefab before Init is called.
        spriteRenderer.sprite = Res.Instance().GetSprite(spriteName);
    }

    public void Add(Garvador.Battle.UnitBuff _buff)
    {
        // Nothing is deduplicated here, so adding the same buff twice stores it twice.
        listBuffs.Add(_buff);
    }
}
}
