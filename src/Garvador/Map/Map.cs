/*
 * Holds a grid of map rooms: each cell of a flat row-major array points to the element covering
 * it, and a parallel flag array marks door cells. Create sizes the arrays and a root object,
 * AddElement places a room only when all its occupied cells are in range and free, and
 * RemoveElement clears them again. Load rebuilds the map from MapData through Create and
 * AddElement, and Save writes it back as JSON. BuildDoors must run after placement to link
 * touching door cells into MapDoor objects.
 */
using System.IO;
using System.Collections.Generic;
using Garvador.System;
using UnityEngine;

namespace Garvador.Map
{

    public class Map
    {
        private            int                          sizeX;
        private            int                          sizeY;
        /// <summary>
        /// Half sizes use integer division (a 7-wide map gives 3) and shift grid coordinates so the
        /// map is centred on the root object's origin.
        /// </summary>
        private            int                          sizeHalfX;
        private            int                          sizeHalfY;

        /// <summary>
        /// Cell (x, y) is at x + y * sizeX; every occupied cell holds its room's component, and
        /// null means the cell is empty.
        /// </summary>
        private            CAMapElement[]               mapElements;
        /// <summary>
        /// Parallel to mapElements; true where an element's shape marks a door node (state 2).
        /// </summary>
        private            bool[]                       mapDoor;

        private            GameObject                   goMap;


        private readonly   List<CAMapElement>           listElements = new List<CAMapElement>();
        private readonly   List<MapDoor>                listDoors    = new List<MapDoor>();

        public             MapData                      mapData      = new MapData();

        public Map()
        {
        }

        public int SizeX { get { return sizeX; } }
        public int SizeY { get { return sizeY; } }

        public CAMapElement[] Elements { get { return mapElements; } }

        public List<CAMapElement> ListElements { get { return listElements; } }

        public bool[] Doors { get { return mapDoor; } }

        public void Create(int _sX, int _sY, Transform _parent)
        {
            // Release runs first, so recreating the map destroys the previous root object before
            // the new arrays are allocated.
            Release();

            sizeX = _sX;
            sizeY = _sY;
            sizeHalfX = _sX / 2;
            sizeHalfY = _sY / 2;
            goMap = new GameObject("map");
            goMap.transform.SetParent(_parent);
            mapElements = new CAMapElement[sizeX * sizeY];
            mapDoor = new bool[sizeX * sizeY];
        }

        /// <summary>
        /// Only the element list, the door list and the root object are cleared; the grid arrays
        /// stay until the next Create.
        /// </summary>
        public void Release()
        {
            listElements.Clear();
            listDoors.Clear();
            
            if (null!=goMap)
            {
                Object.Destroy(goMap);
                goMap = null;
            }
        }

        /// <summary>
        /// Each element's id is rewritten to its index in listElements, and because MapEData is a
        /// class this also changes the live element's nodeData. Save("level1") writes
        /// DB/maps/level1.json under the data path.
        /// </summary>
        public void Save(string _name,string type, bool _fullPath = false)
        {
            mapData.sizeX = sizeX;
            mapData.sizeY = sizeY;
            mapData.elements = new MapEData[listElements.Count];
            for (int i = 0, ilen = mapData.elements.Length; i < ilen; i++)
            {
                mapData.elements[i] = listElements[i].nodeData;
                mapData.elements[i].id = i;
            }

            var json = JsonUtility.ToJson(mapData);
            var path = _name;
            if (!_fullPath)
                path = Configs.GetDataPath() + "DB/maps/" + _name + ".json";
            File.WriteAllText(path, json);
        }

        /// <summary>
        /// Unlike Save, this appends .json only when it is missing, so "level1" and "level1.json"
        /// resolve to the same file.
        /// </summary>
        public void Load(string _name, Transform _parent, bool _fullPath = false, bool _isEditor = false)
        {
            var path = _name;
            if (!_fullPath)
            {
                path = Configs.GetDataPath() + "DB/maps/" + _name;
                if (!path.EndsWith(".json")) path += ".json";
            }

            var json = File.ReadAllText(path);
            Load(JsonUtility.FromJson<MapData>(json), _parent, _isEditor);

            UnityEngine.Debug.Log("map loaded from " + path);
        }

        internal void SwitchType(string newType)
        {        
           
        }

        public void SetAllActive()
        {
            foreach (var e in ListElements) e.SetActive(true);
        }

        /// <summary>
        /// The passed data becomes mapData itself, and each stored MapEData goes to AddElement, so
        /// elements keep their triggers; entries with an unknown config or no room are skipped
        /// silently.
        /// </summary>
        public void Load(MapData data, Transform _parent, bool _editor)
        {
            mapData = data;

            // roomsType selects the prefab folder in AddElement, so an empty value falls back to
            // Prison before any element is created.
            if (string.IsNullOrEmpty(data.roomsType))
                data.roomsType = "Prison";

            Create(mapData.sizeX, mapData.sizeY, _parent);
            for (int i = 0; i < mapData.elements.Length; i++)
            {
                var e = mapData.elements[i];
                AddElement(e.sid, mapData.roomsType, e.x, e.y, e.flip, e.rotate, null, null, e, _editor);
            }
        }

        /// <summary>
        /// Scans the whole grid because the element does not record its cells; the cleared indices
        /// are returned in _nodes.
        /// </summary>
        public bool RemoveElement(CAMapElement e, out List<int> _nodes)
        {
            var nodes = new List<int>();

            for (var i = 0; i < mapElements.Length; i++)
            {
                if (mapElements[i] == e)
                {
                    nodes.Add(i);

                    mapElements[i] = null;
                    mapDoor[i] = false;
                }
            }

            Object.Destroy(e.gameObject);
            _nodes = nodes;

            listElements.Remove(e);
            return true;
        }

        /// <summary>
        /// Returns false with _nodes null when the cell is outside the grid or empty; any covered
        /// cell removes the whole room.
        /// </summary>
        public bool RemoveElement(int _x, int _y, out List<int> _nodes)
        {
            _nodes = null;
            if (_x < 0 || _x >= sizeX || _y < 0 || _y >= sizeY)
                return false;

            var pos = _x + _y * sizeX;

            if (null == mapElements[pos])
                return false;

            var e = mapElements[pos];

            return RemoveElement(e, out _nodes);
        }

        public bool AddElement(string _sidConfig, string _sidRoomType, int _x, int _y, int _flip,
                               int _rotate, NodesArray _nodeArray, List<int> outNodes, MapEData _eData, bool _isEditor = false)
        {
            var elementConfig = Configs.MapElement(_sidConfig);
            if (elementConfig == null)
                return false;
            NodesArray nodes;
            // Without a given NodesArray, the shape comes from the config and is flipped and
            // rotated here; a given array is copied without being transformed again.
            if (_nodeArray == null)
            {
                nodes = new NodesArray(elementConfig.nodes, elementConfig.sizeX, elementConfig.sizeY);
                nodes.Transform(_flip, _rotate);
            }
            else
                nodes = new NodesArray(_nodeArray);


            if (_x < 0 || _x + nodes.sizeX >= sizeX || _y < 0 || _y + nodes.sizeY >= sizeY)
                return false;


            // Overlap is checked before anything is created, so a rejected placement leaves the
            // grid and scene untouched. Example: on a 10-wide map with _x = 2 and _y = 3, node (1,
            // 0) checks cell 1 + 2 + 3 * 10 = 33.
            for (var y = 0; y < nodes.sizeY; y++)
            {
                for (var x = 0; x < nodes.sizeX; x++)
                {
                    if (nodes.Get(x, y) == 0)
                        continue;
                    var pos = x + _x + (_y + y) * sizeX;
                    if (null != mapElements[pos])
                        return false;
                }
            }

            // The world position is the room's centre relative to the map centre: on a 20-wide
            // map, _x = 4 with a 3-wide shape gives 4 - 10 + 1.5 = -4.5.
            float fX = _x - sizeHalfX;
            float fY = _y - sizeHalfY;
            fX += nodes.sizeX / 2.0f;
            fY += nodes.sizeY / 2.0f;

            var go = Res.Instance().InstPref("map2d/elements/" + mapData.roomsType + "/" + elementConfig.sid);
            go.transform.SetParent(goMap.transform);
            var comp = go.GetComponent<CAMapElement>();
            if (null == comp)
                comp = go.AddComponent<CAMapElement>();
            comp.Init(_flip, _rotate, fX, fY, _isEditor);

            // A supplied MapEData is kept by reference, as Load relies on; otherwise the
            // component's own nodeData receives the config sid, position, flip and rotation.
            if (_eData == null)
                comp.nodeData.Set(elementConfig.sid, _x, _y, _flip, _rotate);
            else
                comp.nodeData = _eData;

            // Both branches write the same cells: state 0 is empty, other states occupy the cell
            // and state 2 also marks a door. Only the second branch reports indices in outNodes.
            if (outNodes == null)
            {
                for (var y = 0; y < nodes.sizeY; y++)
                {
                    for (var x = 0; x < nodes.sizeX; x++)
                    {
                        var state = nodes.Get(x, y);
                        if (state == 0)
                            continue;

                        var pos = x + _x + (_y + y) * sizeX;
                        mapElements[pos] = comp;

                        if (state == 2)
                            mapDoor[pos] = true;
                    }
                }
            }
            else
            {
                for (var y = 0; y < nodes.sizeY; y++)
                {
                    for (var x = 0; x < nodes.sizeX; x++)
                    {
                        var state = nodes.Get(x, y);
                        if (state == 0)
                            continue;

                        var pos = x + _x + (_y + y) * sizeX;
                        mapElements[pos] = comp;

                        if (state == 2)
                            mapDoor[pos] = true;

                        outNodes.Add(pos);
                    }
                }
            }

            listElements.Add(comp);

            comp.ShowContent(true);
            return true;
        }

        public CAMapElement FindElementByTrigger(string _trigger)
        {
            for (int i = 0, ilen = listElements.Count; i < ilen; i++)
            {
                var e = listElements[i];
                if (e.nodeData.trigger == _trigger)
                    return e;
            }

            return null;
        }

        private void PushDoor(int _fx, int _fy, int _tx, int _ty)
        {
            var door = new MapDoor();
            door.Init(this, goMap.transform, _fx, _fy, _tx, _ty);
            listDoors.Add(door);
        }

        /// <summary>
        /// Checks only the right and lower neighbour of each door cell, so each adjacent pair gets
        /// one MapDoor whose from side has the lower x or y.
        /// </summary>
        public void BuildDoors()
        {
            var maxY = sizeY - 1;
            var maxX = sizeX - 1;

            for (var y = 0; y < sizeY; y++)
            {
                for (var x = 0; x < sizeX; x++)
                {
                    if (!mapDoor[x + y * sizeX]) continue;

                    if (x != maxX && mapDoor[x + 1 + y * sizeX])
                        PushDoor(x, y, x + 1, y);
                    if (y != maxY && mapDoor[x + (y + 1) * sizeX])
                        PushDoor(x, y, x, y + 1);
                }
            }
        }

        public void UpdateDoorsVisible()
        {
            for (int i = 0, ilen = listDoors.Count; i < ilen; i++)
            {
                var d = listDoors[i];
                d.UpdateVisibleByRooms();
            }
        }

        public void ShowDoorsArrow(CAMapElement _from)
        {
            for (int i = 0, ilen = listDoors.Count; i < ilen; i++)
            {
                var d = listDoors[i];
                d.ShowArrows(_from);
            }
        }

        public void HideDoorsArrow()
        {
            for (int i = 0, ilen = listDoors.Count; i < ilen; i++)
            {
                var d = listDoors[i];
                d.HideArrows();
            }
        }

        /// <summary>
        /// Matches the stored anchor position, not every covered cell; for a cell lookup use
        /// Elements at x + y * SizeX.
        /// </summary>
        public CAMapElement GetElementByPos(int _x, int _y)
        {
            for (int i = 0, ilen = listElements.Count; i < ilen; i++)
            {
                var e = listElements[i];
                if (e.nodeData.x == _x && e.nodeData.y == _y)
                    return e;
            }

            return null;
        }

        public void Process(float _dt)
        {
            for (int i = 0, ilen = listElements.Count; i < ilen; i++)
                listElements[i].Process(_dt);
        }
    }
}
