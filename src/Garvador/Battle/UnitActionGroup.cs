/*
 * Holds the units acting together in one action and lays them out in a row around a centre
 * position.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Garvador.Battle
{
    public class UnitActionGroup
    {
        public float fDefCenterPos;
        public float fCenterPos;

        public List<Unit> listUnits = new List<Unit>();

        public UnitActionGroup(float _defCenterPos)
        {
            fDefCenterPos = _defCenterPos;
        }

        public void SetDefPos()
        {
            fCenterPos = fDefCenterPos;
        }

        /// <summary>
        /// Spaces units 7 apart, moving away from zero: centre -10 with three units gives -10, -17,
        /// -24, while centre 5 gives 5, 12, 19. Call SetDefPos first, since Clear zeroes the
        /// centre.
        /// </summary>
        public void ApplyToUnitsActionPos()
        {
            float step = 7;
            if (fCenterPos < 0) { step = -step; }
            float start = 0;

            for (int i = 0; i < listUnits.Count; i++)
            {
                listUnits[i].drawer.fActionPos = fCenterPos + start;
                start += step;
            }
        }

        public void Clear()
        {
            fCenterPos = 0f;
            listUnits.Clear();
            fCenterPos = 0f;
        }
        public void Add(Unit _u)
        {
            listUnits.Add(_u);
        }
    }


}
