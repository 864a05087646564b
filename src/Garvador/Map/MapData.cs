/*
 * Serializable root record of a map for JsonUtility: grid size, room style, player position,
 * activated rooms and the per-element data array.
 */
using System.Collections.Generic;

namespace Garvador.Map
{

    [global::System.Serializable]
    public class MapData
    {
        #region MapPathData -----------------------
        [global::System.Serializable]
        public class MapPathData
        {
            public int id;
            public string trigger;
            public string triggerValue;
        }
        #endregion

        public string mapSid;
        public int sizeX;
        public int sizeY;
        public string roomsType = "Prison";
        public int playerX;
        public int playerY;
        /// <summary>
        /// Starts at -1, a value no element id takes, since Save numbers elements from 0.
        /// </summary>
        public int lastStandedID = -1;
        public List<MapPathData> activatedRooms = new List<MapPathData>();
        public MapEData[] elements;
    }
}
