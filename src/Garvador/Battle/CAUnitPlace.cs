/*
 * Marks one battle slot by its gamePos, holds the unit standing there, and tells the attached
 * place objects when that unit changes.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

namespace Garvador.Battle
{ 
    public class CAUnitPlace : MonoBehaviour
    {

        public int gamePos = 0;
        Unit unit = null;

        public List<ObjectInPlace> listObjectsInPlace = new List<ObjectInPlace>();

        public void SetUnit(Unit _unit)
        {
            if (unit != _unit)
            {
                unit = _unit;

                foreach (ObjectInPlace oip in listObjectsInPlace)
                {
                    // Only listeners with life set are told, and setting the same unit again
                    // notifies nobody.
                    if (oip.life)
                    {
                        oip.OnNewUnitOnPos(_unit);
                    }
                }
            }

        }


        public Unit GetUnit()
        {
            return unit;
        }

        public Unit GetLifeUnit()
        {
            if (unit != null && !unit.IsReleased() && unit.GetHp() > 0)
            {
                return unit;

            }
            return null;
        }




    /// <summary>
    /// A slot whose unit is null, released or at zero hp counts as free for spawning.
    /// </summary>
    public bool IsCanRespUnitHere()
        {
            if (GetLifeUnit() != null)
            {
                return false;
            }
            return true;

        }


    }
}
