/*
 * Runs the dungeon floor map: it loads or generates a map layout, places the player token, and
 * turns mouse input into moves between rooms. Rooms carry triggers such as battle, event, treasure
 * or end, and entering one dispatches it to battle setup, event dialogs or the next floor. Map
 * state is saved to a per-floor file. The history of activated rooms in map.mapData.activatedRooms
 * feeds the pathfinder, room visibility, the battle count and the room to retreat to after a lost
 * battle. Create must run before the per-frame control and move handling have a map to work on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Iratus.GameMenu;
using Garvador.System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Garvador.Map
{
    public class CAMapGame: MonoBehaviour
    {
        /// <summary>
        /// Singleton handle, assigned in Start, so other components can reach the running map.
        /// </summary>
        public static CAMapGame me;

        public CAMapCamera mapCamera;
        /// <summary>
        /// Backing field for bPause; while true, clicks in ProcessControl are ignored and CloseMap
        /// does nothing.
        /// </summary>
        private bool _bPause = false;

        public Button CloseButton;

        /// <summary>
        /// Current floor; replaced by a new instance on each Create after the old one is released.
        /// </summary>
        private Map map;
        /// <summary>
        /// Player token on the map; recreated by RespUnit on every Create.
        /// </summary>
        private MapUnit unitPlayer;

        /// <summary>
        /// Room the player stands in; it anchors pathfinding, saves and trigger activation.
        /// </summary>
        private CAMapElement currentRoom;

        public GameObject dungeonMapFon;
        public BoxCollider2D mapBG;

        private MapPathfinder mapPathfinder;

        private MapPathElement currentPathElement;

        /// <summary>
        /// Room hit by the mouse ray this frame, or null; rebuilt at the start of every
        /// ProcessControl call.
        /// </summary>
        private CAMapElement dungeonRoomUnderMouse;
        /// <summary>
        /// Room under the mouse when the selection was last rebuilt; ProcessControl compares it
        /// each frame so SelectRooms runs only when the hovered room changes.
        /// </summary>
        private CAMapElement oldMouseSelected;
        
        private bool _bProcessMoveRoom = false;

        /// <summary>
        /// Every MapUnit created by RespUnit; each one is ticked in Update.
        /// </summary>
        private List<MapUnit> listUnits = new List<MapUnit>();

        /// <summary>
        /// Name used in the save path and in localization keys. It holds "level{index}map" for real
        /// floors, but briefly holds a layout name while a new map is generated.
        /// </summary>
        private string sMapName = string.Empty;
        private string sSaveName = string.Empty;  

        /// <summary>
        /// One image per floor; InitFloorButtons recolors them by the current floor index.
        /// </summary>
        public UnityEngine.UI.Image[] floorImages;
        
        /// <summary>
        /// Pausing also tells the menu controller that the map may not be closed.
        /// </summary>
        public bool bPause
        {
            get
            {
                return _bPause;
            }
            set
            {
                _bPause = value;
                GameMenuUIController.me.canClose = !value;
            }
        }

        /// <summary>
        /// Walks the activation history from newest to oldest and returns the newest room whose id
        /// differs from the current room. History ids are used directly as indexes into
        /// ListElements. Example: history ids [2, 5, 5] with the player in room 5 yields element 2.
        /// It returns null when the history is empty or holds only the current room.
        /// </summary>
        private CAMapElement lastStandedElem
        {
            get
            {
                var activatedRooms = map.mapData.activatedRooms;
                if (activatedRooms.Count > 0)
                {
                    for (var i = activatedRooms.Count - 1; i >= 0; --i)
                    {
                        if (activatedRooms[i].id != currentRoom.nodeData.id)
                        {
                            return map.ListElements[activatedRooms[i].id];
                        }
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Remaining door and room waypoints of the move in progress, consumed from the front by
        /// MoveToNextPathElement.
        /// </summary>
        private List<MapPathElement> currentPath = new List<MapPathElement>();

        /// <summary>
        /// Rooms highlighted for the hovered path; the click handler checks them for a pending
        /// trigger.
        /// </summary>
        private List<CAMapElement> listSelectedRooms = new List<CAMapElement>();

        /// <summary>
        /// Rooms the player may move into right now, filled by UpdateVisibilityRooms from the
        /// pathfinder's neighbours; MoveToRoom rejects any other room.
        /// </summary>
        public List<CAMapElement> activeElements = new List<CAMapElement>();

        /// <summary>
        /// Set by the Shift+F8 cheat; ActivateRoom then clears every entered room's trigger instead
        /// of running it.
        /// </summary>
        private bool cheatMode = false;
        
        /// <summary>
        /// When true, MoveToRoom skips the activeElements check.
        /// </summary>
        private bool cheatMoveOnAnyTile = false;

        /// <summary>
        /// True from MoveToRoom until OnRoomIn; it blocks new clicks and map closing during a move,
        /// like bPause.
        /// </summary>
        private bool bProcessMoveRoom
        {
            get
            {
                return _bProcessMoveRoom;
            }
            set
            {
                _bProcessMoveRoom = value;
                GameMenuUIController.me.canClose = !value;
            }
        }
        
        private void Start()
        {
            me = this;
            // Binds the map canvas to the camera named "CameraMapUI"; First throws if no such
            // camera exists.
            GetComponentInChildren<Canvas>().worldCamera = Camera.allCameras.First(c => c.name == "CameraMapUI");
        }

        /// <summary>
        /// Marks the current floor's image with its first child and tints earlier floors gray and
        /// later floors white. Example: with mapIndex 2, images 0 and 1 turn gray, image 2 shows
        /// its marker, and images 3 and up stay white.
        /// </summary>
        private void InitFloorButtons()
        {
            // A coroutine cannot start on an inactive object, so the retry runs on the menu
            // controller and tries again every frame until this map is active.
            if (!isActiveAndEnabled)
            {
                FindObjectOfType<GameMenuUIController>().StartCoroutine(WaitForChangeAction());
                return;
            }
            
            var level = GameData.Instance().data.mapIndex;
            for (int i = 0; i < floorImages.Length; i++)
            {
                var img = floorImages[i];
                if (level == i)
                {
                    img.transform.GetChild(0).gameObject.SetActive(true);
                    img.GetComponent<UnityEngine.UI.Image>().color = Color.white;
                }
                else
                {
                    img.transform.GetChild(0).gameObject.SetActive(false);
                    if (level < i)
                    {
                        img.color = Color.white;
                    }
                    else
                    {
                        img.color = Color.gray;
                    }
                }
            }
        }
        
        private IEnumerator WaitForChangeAction()
        {
            // Yielding a plain value waits one frame before retrying.
            yield return 1;
            InitFloorButtons();
        }
        
        /// <summary>
        /// Toggles the map object and returns whether it is now shown.
        /// </summary>
        public bool OpenMap()
        {
            if (gameObject.activeInHierarchy)
            {
                gameObject.SetActive(false);
                return false;
            }
            gameObject.SetActive(true);
            return true;
        }
        
        public void CloseMap()
        {
            // Closing is refused mid-move or while an event or special screen holds the pause.
            if (bPause || bProcessMoveRoom) return;
            GameMenuUIController.me.CloseMap();
        }
        
        /// <summary>
        /// Callers increment GameData's mapIndex before calling, so mapIndex is the floor to enter.
        /// Index 0 leaves to the main menu. An index covered by levelsConfig.levelData builds that
        /// floor, restores every unit with stats to full health, adds 1000 mana, reloads the allies
        /// panel and saves. Anything past the last configured level opens the win screen. Example:
        /// with 3 level entries, finishing floor 2 passes index 3 and wins.
        /// </summary>
        public void OnMapFloorButtonClick(int mapIndex)
        {
            if (mapIndex == 0)
            {
                FindObjectOfType<GameMenuUIController>().ExitToMain();
                return;
            }
            
            var levelsConfig = Configs.Instance().levelsConfig;
            GameData.OnMapEventPassed("end");
            if (levelsConfig.levelData.Length > mapIndex)
            {
                GenerateNewMap(mapIndex);
                foreach (var allUnit in GameData.Instance().data.allUnits)
                {
                    if (null != allUnit && null != allUnit._stat)
                    {
                        allUnit.Health = allUnit.MaxHealth;
                    }
                }
                GLOBAL.Instance.AddMana(1000);
                var alliesController = FindObjectOfType<AlliesMenuController>();
                alliesController.LoadAllies();
                GameData.Instance().Save("OpenNewFloor");
                return;
            }
            FindObjectOfType<GameMenuUIController>().OpenWinScreen();
        }
        
        /// <summary>
        /// Always uses the "save" slot; a fresh floor whose player room still carries the "start"
        /// trigger shows the intro event.
        /// </summary>
        private void GenerateNewMap(int mapIndex, string name = null, bool forceGen = false)
        {
            Create(mapIndex, "save", name, forceGen);

            if (currentRoom.nodeData.trigger == "start")
            {
                OnStart();
            }
        }
        
        /// <summary>
        /// Stores free-form data on a room, defaulting to the current one, and saves the map at
        /// once.
        /// </summary>
        public void AddAdditionalInfo(string info, CAMapElement element = null)
        {
            if (element == null)
            {
                element = this.currentRoom;
            }

            element.nodeData.additionalData = info;
            Save();
        }

        public string GetAdditionalInfo(CAMapElement element = null)
        {
            if (element == null)
            {
                element = this.currentRoom;
            }

            return element.nodeData.additionalData;
        }

        /// <summary>
        /// Builds the map for a floor. A saved file is loaded unless forceRegen is set. Otherwise a
        /// layout is loaded, and for non-negative indexes the generator fills it before Create
        /// calls itself to load the result. Negative indexes use the tutorial layout without
        /// generation. It then rebuilds doors, the pathfinder, the camera and the player token.
        /// Except when generation runs, it also applies a pending battle result and refreshes
        /// visibility, background and floor buttons.
        /// </summary>
        public void Create(int index, string _saveName, string MapName = null, bool forceRegen = false)
        {
            oldMouseSelected = null;
            var mapGenerationNeeded = false;
            var dungeonGenerationNeeded = false;
            var isMapCleared = false;
            dungeonMapFon.SetActive(true);
            if (index >= 0)
            {
                // The save path is keyed by this floor name, e.g. index 1 with slot "save" gives
                // "save_level1map.mapsave" under GameData's savePath.
                sMapName = "level" + index + "map";
            }
            else
            {
                //check for tut map generationg
                sMapName = "tutorialMap1.json";
                dungeonGenerationNeeded = true;
            }
            sSaveName = _saveName;
            
            if (map != null)
            {
                // Clears the previous floor; the old player token is only hidden, and RespUnit
                // adds a new one.
                map.Release();
                unitPlayer.Hide();
            }
            map = new Map();
            var path = GetSavePath(sMapName, _saveName);

            if (!forceRegen && File.Exists(path))
            {
                map.Load(path, gameObject.transform, true);
                foreach (var element in map.ListElements)
                {
                    // Restores each room's saved shown or hidden state.
                    element.SetShowStatus(element.nodeData.showStatus);
                }
                var gameData = GameData.Instance();
                currentRoom = map.GetElementByPos(map.mapData.playerX, map.mapData.playerY);
                // A nonzero battleResultToMap means the player came back from a battle started on
                // this map.
                if (gameData.data.battleResultToMap != 0)
                {
                    if (currentRoom.nodeData.trigger != "event")
                    {
                        // The room counts as cleared on victory, or on defeat when the room has no
                        // units left. Any other nonzero result wipes the squad and sends the
                        // player back to the room recorded in idPrevRoom.
                        if (gameData.data.battleResultToMap == GameData.BATTLE_RESULT_VICTORY ||
                            (gameData.data.battleResultToMap == GameData.BATTLE_RESULT_DEFEAT && currentRoom.nodeData.units.Count == 0))
                        {
                            isMapCleared = true;
                        }
                        else
                        {
                            RemoveUnits(gameData.data.squad, gameData);
                            gameData.data.battleResultToMap = 0;
                            currentRoom = map.ListElements[gameData.data.idPrevRoom];
                            map.mapData.playerX = currentRoom.nodeData.x;
                            map.mapData.playerY = currentRoom.nodeData.y;
                            // Re-saves the map so the retreat position persists.
                            map.Save(GetSavePath(sMapName, sSaveName), "LoosePlaysInTheRoom-Map", true);
                        }

                        gameData.Save("EndBattlePlaysInTheRoom");
                    }
                    else
                    {
                        if (gameData.data.battleResultToMap != 0)
                        {
                            // In an event room, a non-victory result wipes the squad and is
                            // recorded as a defeat. After half a second the map reopens and the
                            // room is activated again so the event can continue.
                            if (gameData.data.battleResultToMap != GameData.BATTLE_RESULT_VICTORY)
                            {
                                RemoveUnits(gameData.data.squad, gameData);
                                gameData.data.battleResultToMap = GameData.BATTLE_RESULT_DEFEAT;
                            }

                            GLOBAL.Invoke(() =>
                            {
                                FindObjectOfType<GameMenuUIController>().OpenMap(true);
                                ActivateRoom(currentRoom);
                            }, .5f);
                        }
                        
                    }
                }
            }
            else
            {
                if (!dungeonGenerationNeeded)
                {
                    // No save exists: take the requested layout, or a random one from the
                    // configured list.
                    if (ArrayUtils.IsNullOrEmpty(MapName))
                    {
                        sMapName = ArrayUtils.GetRandom(Configs.ListMaps());
                    }
                    else
                    {
                        sMapName = MapName;
                    }
                    mapGenerationNeeded = true;
                }
                else
                {
                    // The tutorial map starts with no pending battle result.
                    GameData.Instance().data.battleResultToMap = 0;
                }
                
                Debug.Log("MAP SAVE DONT FOUND\n" + path);
                map.Load(sMapName, gameObject.transform);
                
                foreach (var element in map.ListElements)
                {
                    element.SetShowStatus(MapEData.SHOWSTATUS_SHOW);
                }
                var startRoom = map.FindElementByTrigger("start");
                if (null == startRoom)
                {
                    Debug.Log("Dont found start room");
                    // Without a room triggered "start" there is nowhere to place the player, so
                    // setup stops before the pathfinder and token exist.
                    return;
                }
                currentRoom = startRoom;
            }
            // Doors and the pathfinder are rebuilt from whichever data was loaded; later queries
            // depend on both.
            map.BuildDoors();
            mapPathfinder = new MapPathfinder(map);

            var playerPos = currentRoom.GetActionPos();
            mapCamera.SetPos(playerPos.x, playerPos.y);
            // Processing with zero time applies the position at once, before the token is placed.
            mapCamera.Process(0);
            unitPlayer = RespUnit();
            unitPlayer.SetPos(playerPos.x, playerPos.y);
            mapCamera.Init();

            if (mapGenerationNeeded)
            {
                map.mapData.mapSid = sMapName;
                // The generator receives the layout rooms and the level's battle, event and delta
                // settings. The recursive Create restores sMapName to "level{index}map" and runs
                // without forceRegen. If a save file now exists at that path it is loaded;
                // otherwise the no-save branch runs again.
                MapGenerator.Generate(this, map.ListElements, sMapName, Configs.Instance().levelsConfig.battles,
                    Configs.Instance().levelsConfig.events, Configs.Instance().levelsConfig.delta, index);
                Create(index, _saveName);
            }
            else
            {
                // The won room's trigger is cleared, and the pathfinder is rebuilt once more after
                // that.
                if (isMapCleared)
                {
                    ClearTriggers(currentRoom);
                    mapPathfinder = new MapPathfinder(map);
                }
                UpdateVisibilityRooms();
                UpdateVisibility();

                FitBG();
                mapCamera.GetBorders(dungeonMapFon.GetComponent<SpriteRenderer>());
                InitFloorButtons();
            }
        }

        private void OnEnable()
        {
            // Re-enabling the map while the current room still has its "start" trigger replays the
            // intro. On first activation currentRoom is still null, so this is skipped.
            if (currentRoom && currentRoom.nodeData.trigger == "start")
            {
                OnStart();
            }
        }

        private MapUnit RespUnit()
        {
            // Each call adds a new unit to listUnits, so every Create adds one.
            var unit = new MapUnit();
            listUnits.Add(unit);
            unit.Init(gameObject.transform);
            return unit;
        }

        /// <summary>
        /// Appends one entry to the activation history in mapData.activatedRooms, then saves.
        /// Missing arguments are taken from data, or from the current room when data is null. The
        /// history feeds lastStandedElem, GetBattlesCount and every pathfinder query in this class.
        /// </summary>
        public void AddDebugEntry(int roomID = -1, string trigger = null, string triggerValue = null, MapEData data = null)
        {
            if (data == null)
            {
                data = currentRoom.nodeData;
            }
            
            if (roomID == -1)
            {
                roomID = data.id;
            }

            if (trigger == null)
            {
                trigger = data.trigger;
            }

            if (triggerValue == null)
            {
                triggerValue = data.triggerValue;
            }

            map.mapData.activatedRooms.Add(new MapData.MapPathData
            {
                id = roomID,
                trigger = trigger,
                triggerValue = triggerValue
            });
            
            Save();
        }

        /// <summary>
        /// Each squad owns four consecutive slots in allUnits. Squad 2 covers slots 8 to 11, and
        /// each is replaced with an empty unit before the allies panel reloads.
        /// </summary>
        private void RemoveUnits(int squad, GameData gameData)
        {
            var start = squad * 4;
            var end = start + 4;
            for (var i = start; i < end; ++i)
            {
                gameData.data.allUnits[i] = new UIUnit(string.Empty);
            }
            GameMenuUIController.me.alliesController.LoadAllies();
        }

        public string GetArenaType()
        {
            // Arena prefix for BattleInit: the map's rooms type plus an underscore, e.g. "x"
            // becomes "x_".
            return map.mapData.roomsType + "_";
        }

        private string GetSavePath(string _mapName, string _saveName)
        {
            return GameData.Instance().savePath + _saveName + "_" + _mapName + ".mapsave";
        }

        /// <summary>
        /// Scales and centers the background collider to cover all room positions with 20% margin,
        /// using the larger bounds side. Example: rooms spanning 10 by 6 units with a collider
        /// width of 5 give a scale of 10 × 1.2 / 5 = 2.4. The collider is left disabled afterwards.
        /// </summary>
        public void FitBG()
        {
            mapBG.enabled = true;
            float minX = 10000, maxX = -10000, maxZ = -10000, minZ = 10000;
            foreach (var mapElement in map.ListElements)
            {
                var pos = mapElement.transform.position;
                if (pos.x > maxX)
                {
                    maxX = pos.x;
                }

                if (pos.x < minX)
                {
                    minX = pos.x;
                }
                
                if (pos.y > maxZ)
                {
                    maxZ = pos.y;
                }
                
                if (pos.y < minZ)
                {
                    minZ = pos.y;
                }
            }

            var szBounds = new Rect(minX, minZ, maxX - minX, maxZ - minZ);

            var scale = Mathf.Max(szBounds.size.x, szBounds.size.y) * 1.2f / mapBG.size.x;
            mapBG.transform.localScale = new Vector3(scale, scale, scale);
            mapBG.transform.position = new Vector3(szBounds.center.x, szBounds.center.y, mapBG.transform.position.z);
            mapBG.enabled = false;
        }
        
        /// <summary>
        /// Writes the player's grid position and the last other room visited into mapData before
        /// writing the file.
        /// </summary>
        public void Save()
        {
            map.mapData.playerX = currentRoom.nodeData.x;
            map.mapData.playerY = currentRoom.nodeData.y;
            if (lastStandedElem)
            {
                map.mapData.lastStandedID = lastStandedElem.nodeData.id;   
            }

            map.Save(GetSavePath(sMapName, sSaveName), "MapSave-Map", true);
        }
        
        /// <summary>
        /// Changing sMapName here also changes the file that Save writes to.
        /// </summary>
        public void Save(string roomTypes, int level)
        {
            map.mapData.roomsType = roomTypes;
            sMapName = "level" + level + "map";
            Save();
        }

        /// <summary>
        /// Marks a room as resolved. It reports the trigger to GameData, empties trigger and value,
        /// removes the room's content, and resets idPrevRoom and the pending battle result. It then
        /// saves, rebuilds the pathfinder and refreshes which rooms are reachable and visible.
        /// </summary>
        private void ClearTriggers(CAMapElement _room)
        {
            GameData.OnMapEventPassed(_room.nodeData.trigger);
            _room.nodeData.trigger = string.Empty;
            _room.nodeData.triggerValue = string.Empty;
            _room.RemoveContent();
            GameData.Instance().data.idPrevRoom = -1;
            GameData.Instance().data.battleResultToMap = 0;

            Save();
            mapPathfinder = new MapPathfinder(map);
            Debug.Log("UpdateMapPathfinder2");
            UpdateVisibilityRooms();
            UpdateVisibility();
        }
        
        /// <summary>
        /// Resets all glow, shows and lights the current room, and replaces activeElements with the
        /// pathfinder's neighbours of the current room. Those neighbours are the only rooms
        /// MoveToRoom accepts.
        /// </summary>
        private void UpdateVisibilityRooms()
        {
            for (var i = 0; i < map.ListElements.Count; ++i)
            {
                map.ListElements[i].Glow = 0;
            }

            currentRoom.SetShowStatus(MapEData.SHOWSTATUS_SHOW);
            currentRoom.Glow = 1;
            ReleaseActive();

            var neighbours = mapPathfinder.GetNeighbours(currentRoom, map.mapData.activatedRooms);
            for (var i = 0; i < neighbours.Length; ++i)
            {
                var element = map.ListElements[neighbours[i]];
                element.SetActive(true);
                activeElements.Add(element);
            }
        }

        private void ReleaseActive()
        {
            while (activeElements.Count > 0)
            {
                activeElements[0].SetActive(false);
                activeElements.RemoveAt(0);
            }
        }

        /// <summary>
        /// Builds a path to every neighbour and takes each path's index 1, the first step away from
        /// the current room. It picks one of those steps at random and adds it to activeElements.
        /// If no path to the chosen room exists, the current room itself is added and returned.
        /// </summary>
        public CAMapElement GetNeighbourCell()
        {
            var neighbours = mapPathfinder.GetNeighbours(currentRoom, map.mapData.activatedRooms);
            var mapElement =
                map.ListElements[
                    (ArrayUtils.GetRandom(
                        neighbours.Select(n =>
                            mapPathfinder.PlotPath(currentRoom, map.ListElements[n], map.mapData.activatedRooms)[1]))
                        )];
            if (null == mapPathfinder.PlotPath(currentRoom, mapElement, map.mapData.activatedRooms))
            {
                activeElements.Add(currentRoom);
                return currentRoom;   
            }
            activeElements.Add(mapElement);
            return mapElement;
        }
        
        void Update ()
        {
            var dt = Time.smoothDeltaTime;

            mapCamera.Process(dt);

            if (CACheatCode.cheatActived)
            {
                if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.F6))
                {
                    var data = GameData.Instance().data;
                    OnMapFloorButtonClick(++data.mapIndex);
                }
                
                if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.F8))
                {
                    cheatMode = true;
                    map.SetAllActive();
                }
                
                if (Input.GetKey(KeyCode.LeftShift) &&
                    Input.GetKeyDown(KeyCode.F9))
                {
                    var strMapSid = string.Empty;
                    var lst = Configs.ListMaps();
                    // The debug field picks a layout by index into the map list; a non-numeric
                    // entry makes int.Parse throw, and an out-of-range one falls back to a random
                    // layout.
                    var mapIndex = FindObjectOfType<DebugUI>().mapGenIndex.text;
                    if (!ArrayUtils.IsNullOrEmpty(mapIndex))
                    {
                        var i = int.Parse(mapIndex);
                        if (i < lst.Count)
                        {
                            strMapSid = lst[i];
                        }
                    }

                    if (ArrayUtils.IsNullOrEmpty(strMapSid))
                    {
                        strMapSid = ArrayUtils.GetRandom(lst);
                    }
                    GenerateNewMap(GameData.Instance().data.mapIndex, strMapSid, true);
                }
                
                if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.I))
                {
                    foreach (var mapElement in map.ListElements)
                    {
                        mapElement.ShowDebugInfo();
                    }
                }
            }

            // Input is handled before units and the map advance, so a click this frame starts a
            // move that is processed in the same frame.
            ProcessControl(dt);

            for (int i = 0; i < listUnits.Count; ++i)
            {
                listUnits[i].Process(dt);
            }

            if (null != map)
                map.Process(dt);
        }

        void ProcessControl(float _dt)
        {
            // The pointer counts as inside only when both viewport coordinates lie strictly
            // between 0 and 0.95; zooming and clicks need that.
            var pointInsideWindow = mapCamera.uCamera.ScreenToViewportPoint(Input.mousePosition);
            var bInsideWindow = true;
            if ((pointInsideWindow.x <= 0) || (pointInsideWindow.y <= 0) || (pointInsideWindow.x >= 0.95f) ||
                (pointInsideWindow.y >= 0.95f))
            {
                bInsideWindow = false;
            }

            dungeonRoomUnderMouse = null;

            Ray ray = mapCamera.uCamera.ScreenPointToRay(Input.mousePosition);

            // Only the highest bit is set, so the ray only hits colliders on layer 31.
            int layerMask = int.MinValue;

            RaycastHit2D intersectRay = Physics2D.GetRayIntersection(ray, Mathf.Infinity, layerMask);
            if(intersectRay && intersectRay.collider != null)
            {
                // A room is found on the hit collider, else on its parent, else through a popup
                // component's hover result.
                var element = intersectRay.collider.gameObject.GetComponent<CAMapElement>();
                if (null == element)
                {
                    element = intersectRay.collider.transform.parent.gameObject.GetComponent<CAMapElement>();
                    if (element == null)
                    {
                        var popupShowing = intersectRay.collider.GetComponent<CAMapElementPopupShowing>();
                        if (popupShowing)
                        {
                            element = popupShowing.onHover() as CAMapElement;
                        }
                    }
                }
                if(null != element)
                {
                    dungeonRoomUnderMouse = element;
                }
            }

            if (bInsideWindow)
            {
                //zoom
                float scroll = Input.GetAxis("Mouse ScrollWheel");
                if (scroll < 0)
                {
                    mapCamera.ZoomGoFar();
                }
                else
                {
                    if (scroll > 0)
                    {
                        mapCamera.ZoomGoNear();
                    }
                }
            }

            // Selection and the popup are rebuilt only when the hovered room changes; SelectRooms
            // records the new one.
            if (oldMouseSelected != dungeonRoomUnderMouse)
            {
                SelectRooms(currentRoom, dungeonRoomUnderMouse);
                if (null != dungeonRoomUnderMouse)
                {
                    ShowPopoupInfo(dungeonRoomUnderMouse.nodeData.trigger, dungeonRoomUnderMouse.nodeData.triggerValue);
                }
            }

            if (dungeonRoomUnderMouse == null)
            {
                CAUiMapPopupInfo.me.Hide();
            }
            // Hover feedback above still runs while paused or in the escape menu, but clicks do
            // not.
            if (bPause || EscMenuController.b_menuOpen)
            {
                return;
            }

            //left mouse
            if (Input.GetKeyDown(KeyCode.Mouse0) && bInsideWindow && !bProcessMoveRoom)
            {
                if (null == dungeonRoomUnderMouse)
                {
                    //це не комірка і не гравець, скинути фіксацію камери
                    mapCamera.StartManualControl();
                }
                else
                {
                    // A click acts on a room other than the current one, or on the current room if
                    // it still holds a trigger other than "start".
                    if ((dungeonRoomUnderMouse != currentRoom) || ((currentRoom.nodeData.trigger != string.Empty) && (currentRoom.nodeData.trigger != "start")))
                    {
                        var bRoomSelected = false;
                        for (int i = 0; i < listSelectedRooms.Count; ++i)
                        {
                            var room = listSelectedRooms[i];
                            // The first highlighted room with a pending trigger ends click
                            // handling. The player moves only if that room is the one clicked, so
                            // clicks on rooms past it do nothing.
                            if ((room.nodeData.trigger != string.Empty) && (room.nodeData.trigger != "start"))
                            {
                                if (dungeonRoomUnderMouse == room)
                                {
                                    MoveToRoom(room);
                                    bRoomSelected = true;
                                }
                                return;
                            }
                        }

                        if (!bRoomSelected)
                        {
                            MoveToRoom(dungeonRoomUnderMouse);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns a room id sequence into waypoints, putting a door waypoint before each room when a
        /// door joins it to the previous one. Example: rooms [4, 7, 9] give door 4-7, room 7, door
        /// 7-9, room 9. The first id is the start and gets no waypoint. Walking begins at once.
        /// </summary>
        private void PlotPath(int[] _rooms)
        {
            var strTxtPath = string.Empty;
            for (var i = 0; i < _rooms.Length; ++i)
            {
                strTxtPath += _rooms[i] + " > ";
            }
            Debug.Log("PATH " + strTxtPath);

            currentPath.Clear();
            currentPathElement = null;

            var roomOld = map.ListElements[_rooms[0]];
            for (var i = 1; i < _rooms.Length; ++i)
            {
                var room = map.ListElements[_rooms[i]];
                var mDoor = roomOld.GetDoorTo(room);
                if (null != mDoor)
                {
                    var path1 = new MapPathElement();
                    path1.InitMapDoor(mDoor);
                    currentPath.Add(path1);
                }
                var path2 = new MapPathElement();
                path2.InitMapElement(room);
                currentPath.Add(path2);
                roomOld = room;
            }

            MoveToNextPathElement();
        }

        private void MoveToNextPathElement()
        {
            // When the waypoints run out, the move finishes by entering currentRoom.
            if (currentPath.Count == 0)
            {
                unitPlayer.EndTeleport();
                OnRoomIn(currentRoom);
                return;
            }

            currentPathElement = currentPath[0];
            currentPath.RemoveAt(0);

            var vPos = currentPathElement.GetPos();
            unitPlayer.MoveToPoint(vPos);
            mapCamera.SetPos(vPos.x, vPos.y);
        }

        /// <summary>
        /// Callback when the token reaches a waypoint. Room waypoints run OnRoomIn, so every room
        /// passed on the way is entered, before the next waypoint is taken.
        /// </summary>
        public void OnUnitMovedToPoint()
        {
            if (currentPathElement.room)
            {
                OnRoomIn(currentPathElement.mapElement);
            }
            MoveToNextPathElement();
        }

        public void MoveToRoom(CAMapElement _room)
        {
            // Only rooms in activeElements can be entered unless the any-tile cheat is set.
            if (!activeElements.Contains(_room) && !cheatMoveOnAnyTile) return;
            
            // UI input stays off during the move; ActivateRoom turns the EventSystem back on.
            FindObjectOfType<EventSystem>().enabled = false;
            var pos = _room.GetActionPos();
            mapCamera.MoveToAfterDelay(pos.x, pos.y);

            unitPlayer.MoveToRoom(_room, true);

            SoundManager.PlaySet(null, ISoundGiver.me.GetSound("map_chose_cell"));

            bProcessMoveRoom = true;
            if (null != oldMouseSelected)
            {
                oldMouseSelected.Glow = 0;
                oldMouseSelected.SetSelect(false);
                oldMouseSelected = null;
            }

            foreach (var mapElement in map.ListElements)
            {
                mapElement.Glow = 0;
            }
        }

        /// <summary>
        /// Ends the move, shows the room just left, makes the new room current and refreshes the
        /// reachable set. The new room's trigger runs next; the map is saved here only when no
        /// trigger ran, because a triggered room is saved through AddDebugEntry.
        /// </summary>
        public void OnRoomIn(CAMapElement _room)
        {
            bProcessMoveRoom = false;

            if (currentRoom != null)
            {
                currentRoom.SetShowStatus(MapEData.SHOWSTATUS_SHOW);
            }

            currentRoom = _room;

            UpdateVisibilityRooms();

            var actionEvent = ActivateRoom(currentRoom);

            if (!actionEvent)
            {
                Save();
            }
        }
        
        /// <summary>
        /// Returns true when the room had a trigger that was dispatched, false for empty rooms or
        /// in cheat mode. The room is logged in the activation history before the dispatch.
        /// </summary>
        private bool ActivateRoom(CAMapElement _room)
        {
            FindObjectOfType<EventSystem>().enabled = true;

            if (cheatMode)
            {
                ClearTriggers(_room);
                return false;
            }

            if (_room.nodeData.trigger == string.Empty)
            {
                return false;
            }

            var strTrigger = _room.nodeData.trigger;
            var strTriggerValue = _room.nodeData.triggerValue;
            var data = _room.nodeData;
            AddDebugEntry(data: data);

            switch (strTrigger)
            {
                case "battle":
                {
                    BeginBattle(strTriggerValue, _room);
                }
                    break;
                case "event":
                {
                    OpenEvent(strTriggerValue);
                }
                    break;
                case "grave":
                {
                    OpenGrave();
                }
                    break;
                case "fountain":
                {
                    OpenFountain();
                }
                    break;
                case "altar":
                {
                    OpenAltar();
                }
                    break;
                case "treasure":
                {
                    OpenTreasure();
                }
                    break;
                case "sacrifice_altar":
                {
                    OpenSacrificeAltar();
                }
                    break;
                // Moves to the next floor, with the win screen after the last configured level.
                case "end":
                {
                    GameData.Instance().data.mapIndex++;
                    OnMapFloorButtonClick(GameData.Instance().data.mapIndex);
                }
                    break;
                default:
                {
                    // Unhandled triggers, including "start", are simply cleared.
                    ClearTriggers(_room);
                }
                    break;
            }
            return true;
        }

        /// <summary>
        /// Only battle rooms get a popup. Boss and elite battles get a fixed heading. Other battles
        /// list enemy ids separated by commas, so ["a", "b"] gives "a, b". Every configured enemy
        /// contributes its map avatar; any other trigger hides the popup.
        /// </summary>
        private void ShowPopoupInfo(string trigger, string triggerValue)
        {
            if (trigger == "battle")
            {
                var txt = "<b><size=50>Battle</size></b>\n";
                var photosList = new List<string>();

                if (string.Empty != triggerValue)
                {
                    var battleConfig = Configs.Battle(triggerValue);

                    if (null != battleConfig)
                    {
                        if(battleConfig.type == BattleConfig.BattleType.Boss)
                        {
                            txt = "<b><size=50>Boss Fight!</size></b>";
                        }
                        else if( battleConfig.type == BattleConfig.BattleType.Elite )
                        {
                            txt = "<b><size=50>Elite Squad Fight!</size></b>";
                        }
                        else 
                        {
                            txt += "\nFound enemies:\n";
                            for (var i = 0; i < battleConfig.enemies.Length; ++i)
                            {
                                if (i != 0) txt += ", ";
                                txt += battleConfig.enemies[i];
                            }
                        }

                        for (var i = 0; i < battleConfig.enemies.Length; ++i)
                        {
                            var enemy = Configs.UnitSystem(battleConfig.enemies[i]);
                            photosList.Add(enemy.mapAvatar);
                        }

                    }
                    else
                    {
                        txt += "\nUnknown enemy";
                    }
                }
                else
                {
                    txt += "\nUnknown enemy";
                }
                CAUiMapPopupInfo.me.Show(txt, photosList);
            }
            else {
                CAUiMapPopupInfo.me.Hide();
            }
        }

        private void DeselectRooms()
        {
            for (var i = 0; i < listSelectedRooms.Count; ++i)
            {
                listSelectedRooms[i].SetSelect(false);
            }
            listSelectedRooms.Clear();
        }

        /// <summary>
        /// Highlights the path from the current room to the hovered one, stopping at and including
        /// the first room with a pending trigger. If the current room still has its own trigger
        /// other than "start", only it is highlighted. Storing oldMouseSelected first keeps
        /// ProcessControl from repeating this next frame.
        /// </summary>
        private void SelectRooms(CAMapElement _from, CAMapElement _to)
        {
            oldMouseSelected = dungeonRoomUnderMouse;

            DeselectRooms();
            if (null == dungeonRoomUnderMouse)
            {
                return;
            }

            if (_from.nodeData.trigger != string.Empty && _from.nodeData.trigger != "start")
            {
                listSelectedRooms.Add(_from);
                _from.SetSelect(true);
                return;
            }

            var arrayRooms = mapPathfinder.PlotPath(_from, _to, map.mapData.activatedRooms, true);
            if (null != arrayRooms)
            {
                for (var i = 0; i < arrayRooms.Length; ++i)
                {
                    var room = map.ListElements[arrayRooms[i]];

                    listSelectedRooms.Add(room);
                    room.SetSelect(true);

                    if ((room.nodeData.trigger != string.Empty) && (room != currentRoom))
                    {
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Shows each room the pathfinder can reach from the current room under the activation
        /// history and hides the rest; the current room is left as it is.
        /// </summary>
        private void UpdateVisibility()
        {
            if (null != mapPathfinder)
            {
                for (var i = 0; i < map.ListElements.Count; ++i)
                {
                    var room = map.ListElements[i];
                    if (room != currentRoom)
                    {
                        var path = mapPathfinder.PlotPath(currentRoom, room, map.mapData.activatedRooms, false);
                        if (null == path)
                        {
                            room.SetShowStatus(MapEData.SHOWSTATUS_HIDE);
                        }
                        else
                        {
                            room.SetShowStatus(MapEData.SHOWSTATUS_SHOW);
                        }
                    }
                }
            }
        }

        #region Events

        private void OnStart()
        {
            // Negative floor indexes skip the intro.
            if (GameData.Instance().data.mapIndex < 0)
            {
                return;
            }
            // Intro dialog with a single close option; its text key is built from sMapName, e.g.
            // "level1map_start_text".
            var eventConfig = new MapEventConfig
            {
                text = sMapName + "_start_text",
                options = new List<MapEventOption>
                {
                    new MapEventOption
                    {
                        text = ("ev_close"),
                        action = "close",
                        actionParam = string.Empty
                    }
                }
            };

            OpenEvent(eventConfig);
            // The header key is one-based: mapIndex 0 reads "1floorName". Activating the start
            // room then clears its "start" trigger through the default case.
            CAUiMapEvent.me.PushHeader(LocKit.Get((GameData.Instance().data.mapIndex + 1) + "floorName").text);
            ActivateRoom(currentRoom);
        }

        /// <summary>
        /// A boss fight starts from a dialog whose only option starts the battle with the boss id
        /// plus ".default".
        /// </summary>
        private void OpenBoss(string bossSid)
        {
            var eventConfig = new MapEventConfig
            {
                text = sMapName + "_boss_text",
                options = new List<MapEventOption>
                {
                    new MapEventOption
                    {
                        text = ("to_boss_event"),
                        action = "startBattle",
                        actionParam = bossSid + ".default"
                    }
                }
            };

            OpenEvent(eventConfig);
        }

        private void BeginBattle(string _sidBattleConfig, CAMapElement _room)
        {
            // Saves before leaving for battle.
            Save();
            var battleConfig = Configs.Battle(_sidBattleConfig);
            if (null != battleConfig && battleConfig.type == BattleConfig.BattleType.Boss)
            {
               OpenBoss(_sidBattleConfig);
               return;
            }

            // The battle gets the last other room visited as the retreat room, or this room if
            // there is none.
            int lastRoomId;
            if (lastStandedElem)
            {
                lastRoomId = lastStandedElem.nodeData.id;
            }
            else
            {
                lastRoomId = _room.nodeData.id;
            }
            
            if (null != battleConfig)
            {
                GLOBAL.Instance.battlesCount = GetBattlesCount();
                if (ArrayUtils.IsNullOrEmpty(battleConfig.arena))
                {
                    // The tutorial's index -1 draws arenas from level 0. The chosen arena is
                    // written into the battle config, so a config that already names an arena
                    // keeps it.
                    var mapIndex = GameData.Instance().data.mapIndex;
                    if (mapIndex == -1)
                    {
                        mapIndex = 0;
                    }
                    battleConfig.arena = ArrayUtils.GetRandom(Configs.Instance().levelsConfig.levelData[mapIndex].arena);
                }
                BattleInit.Init(battleConfig, _room.nodeData.units, GetArenaType(), lastRoomId, _room.nodeData.id);
            }
        }

        /// <summary>
        /// Counts distinct room ids logged with a "battle" trigger. Example: ids 3, 3, 7 give 2.
        /// With onlyVictorious, one is subtracted when the newest history entry is not the current
        /// room.
        /// </summary>
        public int GetBattlesCount(bool onlyVictorious = false)
        {
            var battleCompleteCount = map.mapData
                .activatedRooms.Where(r => r.trigger == "battle")
                .GroupBy(r => r.id).Count();
            if (onlyVictorious)
            {
                if (map.mapData.activatedRooms.Count > 0 &&
                    map.mapData.activatedRooms[map.mapData.activatedRooms.Count - 1].id != currentRoom.nodeData.id)
                {
                    battleCompleteCount--;
                }
            }
            return battleCompleteCount;
        }

        /// <summary>
        /// An unknown event id returns null from the lookup, and the overload below then does
        /// nothing.
        /// </summary>
        private void OpenEvent(string _eventSidConfig)
        {
            var eventConfig = Configs.MapEvent(_eventSidConfig);
            OpenEvent(eventConfig);
        }

        /// <summary>
        /// Saves, pauses the map and hands the config and current room id to the event window.
        /// </summary>
        public void OpenEvent(MapEventConfig eventConfig)
        {
            if (null != eventConfig)
            {
                Save();
                bPause = true;
                CAUiMapEvent.me.Init(eventConfig, currentRoom.nodeData.id);
            }
        }

        public void CloseEvent()
        {
            OnEventEnd();
            CAUiMapEvent.me.OnClose();
        }

        /// <summary>
        /// Lifts the pause, has the allies panel check the squad, then resolves the current room's
        /// trigger.
        /// </summary>
        public void OnEventEnd()
        {
            bPause = false;
            FindObjectOfType<AlliesMenuController>().CheckSquad();
            ClearTriggers(currentRoom);
        }

        /// <summary>
        /// Each special room sets bPause before opening its screen; within this class only
        /// OnEventEnd clears it.
        /// </summary>
        private void OpenTreasure()
        {
            bPause = true;
            CASpecialEventController.me.OpenTreasure();
        }

        private void OpenAltar()
        {
            bPause = true;
            CASpecialEventController.me.OpenAltar();
        }

        private void OpenGrave()
        {
            bPause = true;
            CASpecialEventController.me.OpenGrave();
        }

        private void OpenFountain()
        {
            bPause = true;
            CASpecialEventController.me.OpenFountain();
        }

        private void OpenSacrificeAltar()
        {
            bPause = true;
            CASpecialEventController.me.OpenSacrificeAltar();
        }
        
        #endregion
    }
}
