/*
 * Connects two rooms through a pair of touching door cells and drives the arrow and light markers
 * shown on that connection. Init resolves both cells to their elements through the map grid and
 * registers the door with each room. ShowArrows and ShowLight create their marker on first use and
 * turn it to point across the door, and UpdateVisibleByRooms picks the light from the rooms' show
 * status.
 */
using UnityEngine;
using Garvador.System;

namespace Garvador.Map
{
    public class MapDoor
    {
        private            GameObject                   gameObject;

        private            GameObject                   goArrow;
        private            GameObject                   goLight;

        public             CAMapElement                 elementFrom;
        public             CAMapElement                 elementTo;

        /// <summary>
        /// Grid coordinates of the two cells; doors built by BuildDoors always have the from cell
        /// at the smaller x or y.
        /// </summary>
        private            int                          fromNodeX;
        private            int                          fromNodeY;
        private            int                          toNodeX;
        private            int                          toNodeY;

        public             Vector3                      pos;

        public MapDoor()
        {
        }

        /// <summary>
        /// Both cells must hold an element, which BuildDoors ensures because door flags are set
        /// only on occupied cells; the door is added to both rooms' door lists.
        /// </summary>
        public void Init(Map _map, Transform _parent, int _fx, int _fy, int _tx, int _ty)
        {
            fromNodeX = _fx;
            fromNodeY = _fy;
            toNodeX = _tx;
            toNodeY = _ty;

            elementFrom = _map.Elements[fromNodeX + (fromNodeY * _map.SizeX)];
            elementTo = _map.Elements[toNodeX + (toNodeY * _map.SizeX)];

            elementFrom.doors.Add(this);
            elementTo.doors.Add(this);
        }

        /// <summary>
        /// Order does not matter: this is true for (from, to) and for (to, from).
        /// </summary>
        public bool IsBetween(CAMapElement _e0, CAMapElement _e1)
        {
            if (_e0 == elementFrom && _e1 == elementTo)
                return true;

            if (_e0 == elementTo && _e1 == elementFrom)
                return true;

            return false;
        }

        /// <summary>
        /// A door that does not touch _from hides its existing arrow and returns, so calling this
        /// on every door shows arrows only around one room.
        /// </summary>
        public void ShowArrows(CAMapElement _from)
        {
            if ((elementFrom != _from) && (elementTo != _from))
            {
                if (goArrow != null)
                    goArrow.SetActive(false);
                return;
            }

            if (goArrow != null)
                goArrow.SetActive(true);
            else
            {
                goArrow = Res.Instance().InstPref("map2d/map_arrow");
                goArrow.transform.SetParent(gameObject.transform.parent);
                goArrow.transform.localPosition = gameObject.transform.localPosition;
                goArrow.transform.localScale = Vector3.one;
            }

            // Vertical door, at ±90 degrees. Example: from (3, 2) to (3, 3), seen from
            // elementFrom, gives f = -1 and so -90; seen from elementTo the sign flips to +90.
            if (fromNodeX == toNodeX)
            {
                var f = -1.0f;
                if (fromNodeY > toNodeY)
                    f = 1.0f;
                if (_from != elementFrom)
                    f *= -1.0f;
                goArrow.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 90.0f * f);
            }
            else
            {
                // Horizontal door: from (2, 5) to (3, 5) starts at 0, and seeing it from
                // elementFrom adds 180; seen from elementTo it stays at 0.
                var f = 0.0f;
                if (fromNodeX > toNodeX) f = 180.0f;
                if (_from == elementFrom) f += 180.0f;
                goArrow.transform.localEulerAngles = new Vector3(0.0f, 0.0f, f);
            }
        }

        public void HideArrows()
        {
            if (goArrow != null)
                goArrow.SetActive(false);
        }

        /// <summary>
        /// Uses the same selection and rotation rules as ShowArrows, applied to the entrance marker
        /// created on first use.
        /// </summary>
        public void ShowLight(CAMapElement _from)
        {
            if ((elementFrom != _from) && (elementTo != _from))
            {
                if (goLight != null)
                    goLight.SetActive(false);
                return;
            }

            if (goLight != null)
                goLight.SetActive(true);
            else
            {
                goLight = Res.Instance().InstPref("map2d/map_enter");
                goLight.transform.SetParent(gameObject.transform.parent);
                goLight.transform.localPosition = gameObject.transform.localPosition;
                goLight.transform.localScale = Vector3.one;
            }

            if (fromNodeX == toNodeX)
            {
                var f = -1.0f;
                if (fromNodeY > toNodeY)
                    f = 1.0f;
                if (_from != elementFrom)
                    f *= -1.0f;
                goLight.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 90.0f * f);
            }
            else
            {
                var f = 0.0f;
                if (fromNodeX > toNodeX) f = 180.0f;
                if (_from == elementFrom) f += 180.0f;
                goLight.transform.localEulerAngles = new Vector3(0.0f, 0.0f, f);
            }
        }

        public void HideLight()
        {
            if (goLight != null)
                goLight.SetActive(false);
        }

        public void UpdateVisibleByRooms()
        {
            // c counts the visible rooms (status other than hide) and by keeps the last visible
            // one; the light shows only when exactly one side is visible, from that side.
            var c = 0;

            CAMapElement by = null;

            if (elementFrom.nodeData.showStatus != MapEData.SHOWSTATUS_HIDE)
            {
                by = elementFrom;
                c++;
            }

            if (elementTo.nodeData.showStatus != MapEData.SHOWSTATUS_HIDE)
            {
                by = elementTo;
                c++;
            }

            if (c > 0)
            {
                gameObject.SetActive(true);
                if (c == 1)
                    ShowLight(by);
                else
                    HideLight();
            }
            else
            {
                gameObject.SetActive(false);
                HideLight();
            }

            gameObject.SetActive(false);
        }
    }
}
