/*
 * Serializable record for one room, stored in MapData and on each placed element: config sid, grid
 * anchor, flip and rotation, trigger strings, show status, enemy units and plot links. Set fills
 * only the placement fields and leaves trigger, status and lists as they are.
 */
using System.Collections.Generic;

namespace Garvador.Map
{

    [global::System.Serializable]
    public class MapEData
    {
        public const int FLIP_X = 2;
        public const int FLIP_Y = 4;

        /// <summary>
        /// Rotation is stored as a count of quarter turns, from 0 to 3.
        /// </summary>
        public const int ROTATE_0 = 0;
        public const int ROTATE_90 = 1;
        public const int ROTATE_180 = 2;
        public const int ROTATE_270 = 3;

        /// <summary>
        /// MapDoor treats any status other than SHOWSTATUS_HIDE as visible.
        /// </summary>
        public const int SHOWSTATUS_HIDE = 0;
        public const int SHOWSTATUS_GRAY = 1;
        public const int SHOWSTATUS_SHOW = 2;


        public string sid;
        public int id;
        public int x;
        public int y;
        public int flip;
        public int rotate;
        public string trigger = string.Empty;
        public string triggerValue = string.Empty;
        public string additionalData = string.Empty;
        public int showStatus = MapEData.SHOWSTATUS_SHOW;
        public bool key = false;
        public List<EnemyUnit> units = new List<EnemyUnit>();

        public List<MapElementPlots> plot = new List<MapElementPlots>();

        public void Set(string _sid, int _x, int _y, int _flip, int _rotate)
        {
            sid = _sid;
            x = _x;
            y = _y;
            flip = _flip;
            rotate = _rotate;
        }
    }

    [global::System.Serializable]
    public class MapElementPlots
    {
        public int fromID;
        public int toID;

        /// <summary>
        /// Compares fromID and toID by value, so two separately created links with the same ids are
        /// equal; null or another type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is MapElementPlots)
            {
                var plot = obj as MapElementPlots;

                return (this.fromID == plot.fromID && this.toID == plot.toID);
            }
            return false;
        }
    }
}
