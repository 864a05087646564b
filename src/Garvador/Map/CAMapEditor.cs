/*
 * Runs the map editor: a singleton component that owns a 128×128 Map, a grid viewer and a
 * background, and each frame sends mouse and key input to the handler of the current mode (add,
 * remove, element properties or move). Grid cells are addressed with the origin at the map centre,
 * offset by SizeX/2 and SizeY/2. Every successful add or remove reports its affected nodes, which
 * are repainted as 0 empty, 1 occupied or 2 door before the grid mesh is rebuilt. Moving an
 * element removes it and carries its data in a preview until it is placed again, or put back on a
 * mode switch.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Garvador.System;
using UnityEngine.EventSystems;

namespace Garvador.Map
{
  public class CAMapEditor : MonoBehaviour
  {
    public enum EMode
    {
      ModeNone,
      ModeAdd,
      ModeRemove,
      ModeElementProp,
      ModeMove
    }

    /// <summary>
    /// Set in Start; palette entries call SelectElementConfig through it.
    /// </summary>
    public static CAMapEditor me;

    public CANodeViewer nodeViewer;
    public CAEditorFon editorFon;
    public Camera mainCamera;
    public GameObject goEditorElementsContent;
    public GameObject goPanelElementProp;
    public Text elName;
    public InputField ifElTrigger;
    public InputField ifElTriggerValue;
    public string mapName = "test";
    public Text mapNameText;
    public InputField ifBattlesCount;
    public InputField ifEventsCount;
    public InputField ifDeltaCount;
    public InputField ifBossBattleSid;
    public InputField minDifficulty;
    public InputField maxDifficulty;

    /// <summary>
    /// Static and toggled in every Start, so its value carries between scenes; sprite paths and
    /// AddElement use it to choose between Cave and Prison.
    /// </summary>
    public static bool caveSkin { get; private set; }

    private Vector3 mouseWorldPos;

    private Map map;
    EMode mode = EMode.ModeAdd;
    MapSelectElement mapSelectElement = new MapSelectElement();
    int iSelectElementConfig = 0;
    MapElementConfig selectElementConfig;
    
    void Start()
    {
      // The first editor start in a run turns it on, and each later start flips it again.
      caveSkin = !caveSkin;
      InputHandler.Instance.RegisterEvent(KeyCode.Escape, ()=> { EscMenuController.MenuOpen(); }, false);
      me = this;
      goPanelElementProp.SetActive(false);
      
      if (null == mainCamera)
      {
        mainCamera = Camera.main;
      }

      map = new Map();
      map.Create(128, 128, null);

      nodeViewer.Init(map.SizeX, map.SizeY);
      editorFon.Init(map.SizeX, map.SizeY);

      List<MapElementConfig> elConfigs = Configs.GetMapElementsList();
      // Palette index i is the same index SelectElementConfig uses into
      // Configs.GetMapElementsList().
      for (int i = 0; i < elConfigs.Count; i++)
      {
        GameObject go = Res.Instance().InstPref("map2d/editorElement");
        CAEditorElement editorElement = go.GetComponent<CAEditorElement>();
        editorElement.Init(i, elConfigs[i], goEditorElementsContent.transform);
      }

      // Needs at least one element config, since the list is indexed directly.
      SelectElementConfig(0);
    }

    public void SwitchType(string newType)
    {
      map.SwitchType(newType);
    }

    public void SelectElementConfig(int _i)
    {
      // Clicking a palette entry in another mode switches to add mode first; SetModeAdd reselects
      // the old index, which is then replaced below.
      if (mode != EMode.ModeAdd)
      {
        SetModeAdd();
      }

      iSelectElementConfig = _i;
      selectElementConfig = Configs.GetMapElementsList()[_i];
      mapSelectElement.Release();
      mapSelectElement.Init(selectElementConfig, map);
    }

    bool bGridShowed = true;
    public void GridChange()
    {
      bGridShowed = !bGridShowed;
      nodeViewer.gameObject.SetActive(bGridShowed);
      editorFon.gameObject.SetActive(bGridShowed);
    }

    public void SetModeElementProp()
    {
      // RestoreMovedElement must run before Release and before the mode changes, because it checks
      // both the move mode and the active preview.
      RestoreMovedElement();
      mapSelectElement.Release();
      mode = EMode.ModeElementProp;
    }
    
    public void SetModeAdd()
    {
      RestoreMovedElement();
      // mode is set before SelectElementConfig so that its mode check does not call back into
      // SetModeAdd.
      mode = EMode.ModeAdd;
      SelectElementConfig(iSelectElementConfig);
      goPanelElementProp.SetActive(false);
    }

    public void SetModeMove()
    {
      RestoreMovedElement();
      mapSelectElement.Release();

      mode = EMode.ModeMove;
      goPanelElementProp.SetActive(false);
    }

    // A picked-up element that was never placed goes back to where it was picked up from.
    private void RestoreMovedElement()
    {
      if (mode != EMode.ModeMove || !mapSelectElement.active)
      {
        return;
      }
      int x = (int)startMovedPos.x;
      int y = (int)startMovedPos.y;
      selectedData.x = x;
      selectedData.y = y;
      List<int> affectNodes = new List<int>();
      // The picked-up data object goes back to its original cell, keeping whatever flip and
      // rotation are currently set on the preview.
      if (map.AddElement(selectElementConfig.sid, caveSkin ? "Cave" : "Prison", x, y, mapSelectElement.Flip, mapSelectElement.Rotate, mapSelectElement.Nodes, affectNodes, selectedData, true))
      {
        for (int i = 0; i < affectNodes.Count; i++)
        {
          nodeViewer.SetNode(affectNodes[i], map.Doors[affectNodes[i]] ? 2 : 1);
        }
        nodeViewer.UpdateMesh();
      }
    }

    public void SetModeRemove()
    {
      RestoreMovedElement();
      mapSelectElement.Release();

      mode = EMode.ModeRemove;
      goPanelElementProp.SetActive(false);
    }

    public void Save()
    {
      CAUiMapEditorSelectFile.me.Open(true);
    }

    /// <summary>
    /// Writes under the current mapName without a dialog; Ctrl+S takes this path once the name is
    /// something other than "test".
    /// </summary>
    public void GoSave()
    {
      mapNameText.text = mapName;
      map.Save(mapName, string.Empty, false);
    }

    public void Load()
    {
      CAUiMapEditorSelectFile.me.Open(false);
    }

    public void GoLoad()
    {
      mapNameText.text = mapName;

      // After loading, the grid and background are rebuilt for the loaded size, and every node is
      // repainted from Elements and Doors, because the old grid state no longer applies.
      map.Load(mapName, null, false, true);

      nodeViewer.Init(map.SizeX, map.SizeY);
      editorFon.Init(map.SizeX, map.SizeY);

      for (int i = 0; i < map.Elements.Length; i++)
      {
        int flag = 0;
        if (map.Elements[i] != null)
        {
          if (map.Doors[i])
          {
            flag = 2;
          }
          else
          {
            flag = 1;
          }
        }

        nodeViewer.SetNode(i, flag);
      }
      nodeViewer.UpdateMesh();

      foreach (CAMapElement el in map.ListElements)
      {
        el.ShowContent(true);
      }
    }

    private void ProcessModeAdd()
    {
      float halfConfWidth = selectElementConfig.sizeX * 0.5f;
      float halfConfHeight = selectElementConfig.sizeY * 0.5f;
      // Centres the element on the cursor: for a 3-wide element at mouse x 0.7 on a 128-wide map,
      // floor(0.7 - 1.5) = -1, plus 64, gives cell 63, so the element covers cells 63 to 65.
      int clickedX = Mathf.FloorToInt(mouseWorldPos.x - halfConfWidth) + map.SizeX / 2;
      int clickedY = Mathf.FloorToInt(mouseWorldPos.y - halfConfHeight) + map.SizeY / 2;

      // The preview follows the cursor every frame; only a click commits it through AddElement.
      mapSelectElement.SetPos(clickedX, clickedY);
      
      if (Input.GetKeyDown(KeyCode.Mouse0))
      {
        List<int> affectNodes = new List<int>();
        
        if (map.AddElement(selectElementConfig.sid, caveSkin?"Cave":"Prison", clickedX, clickedY, mapSelectElement.Flip, mapSelectElement.Rotate, mapSelectElement.Nodes, affectNodes, null, true))
        {
          for (int i = 0; i < affectNodes.Count; i++)
          {
            if (map.Doors[affectNodes[i]])
            {
              nodeViewer.SetNode(affectNodes[i], 2);
            }
            else
            {
              nodeViewer.SetNode(affectNodes[i], 1);
            }
          }

          nodeViewer.UpdateMesh();
        }
      }

      // D and A toggle opposite flip bits, and the bit each key toggles swaps when the rotation is
      // neither ROTATE_0 nor ROTATE_180.
      if (Input.GetKeyDown(KeyCode.D))
      {
        if (mapSelectElement.Rotate == MapEData.ROTATE_0 || mapSelectElement.Rotate == MapEData.ROTATE_180)
        {
          mapSelectElement.Flip = mapSelectElement.Flip ^ MapEData.FLIP_X;
        }
        else
        {
          mapSelectElement.Flip = mapSelectElement.Flip ^ MapEData.FLIP_Y;
        }
      }

      if (Input.GetKeyDown(KeyCode.A))
      {
        if (mapSelectElement.Rotate == MapEData.ROTATE_0 || mapSelectElement.Rotate == MapEData.ROTATE_180)
        {
          mapSelectElement.Flip = mapSelectElement.Flip ^ MapEData.FLIP_Y;
        }
        else
        {
          mapSelectElement.Flip = mapSelectElement.Flip ^ MapEData.FLIP_X;
        }
      }

      // W steps the rotation by one and wraps to 0 past ROTATE_270.
      if (Input.GetKeyDown(KeyCode.W))
      {
        int nr = mapSelectElement.Rotate;
        nr++;
        if (nr > MapEData.ROTATE_270)
          nr = 0;
        mapSelectElement.Rotate = nr;
      }
    }

    private void ProcessModeRemove()
    {
      if (Input.GetKeyDown(KeyCode.Mouse0))
      {
        // No half-size offset here: removal targets the single cell under the cursor.
        int clickedX = Mathf.FloorToInt(mouseWorldPos.x) + map.SizeX / 2;
        int clickedY = Mathf.FloorToInt(mouseWorldPos.y) + map.SizeY / 2;
        List<int> affectNodes = new List<int>();
        if (map.RemoveElement(clickedX, clickedY, out affectNodes))
        {
          for (int i = 0; i < affectNodes.Count; i++)
          {
            nodeViewer.SetNode(affectNodes[i], 0);
          }
          nodeViewer.UpdateMesh();
        }
      }
    }

    private void ProcessElementProp()
    {
      if (Input.GetKeyDown(KeyCode.Mouse0))
      {
        Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
        // int.MinValue sets only bit 31, so the ray hits colliders on layer 31 only.
        int layerMask = int.MinValue;
        RaycastHit2D hit = Physics2D.GetRayIntersection(ray, Mathf.Infinity, layerMask);
        if (null != hit && (bool)hit && null != hit.collider)
        {
          Debug.Log("Hit "+hit.collider.gameObject.name);
          CAMapElement _element = hit.collider.gameObject.GetComponent<CAMapElement>();
          if (null == _element)
          {
            // Falls back to the parent when the collider sits on a child object of the element.
            _element = hit.collider.transform.parent.gameObject.GetComponent<CAMapElement>();
          }
          if (null != _element)
          {
            SelectElement(_element);
          }
        }
      }
    }

    public CAMapElement selectedElement;
    MapEData selectedData;
    /// <summary>
    /// Shows the property panel filled from the element's data; the trigger handlers below write
    /// edits back to this selectedElement.
    /// </summary>
    private void SelectElement(CAMapElement _element)
    {
      goPanelElementProp.SetActive(true);
      selectedElement = _element;
      MapEData data = _element.nodeData;
      elName.text = "["+data.x+","+data.y+"] "+data.sid;
      ifElTrigger.text = data.trigger;
      ifElTriggerValue.text = data.triggerValue;
    }

    Vector2 startMovedPos;
    /// <summary>
    /// Works in two phases: with no active preview, a click picks up the element under the cursor;
    /// while the preview is active, it follows the cursor until a click or Escape places it.
    /// </summary>
    private void ProcessElementMove()
    {
      if (mapSelectElement.active)
      {
        float halfConfWidth = selectElementConfig.sizeX * 0.5f;
        float halfConfHeight = selectElementConfig.sizeY * 0.5f;
        int clickedX = Mathf.FloorToInt(mouseWorldPos.x - halfConfWidth) + map.SizeX / 2;
        int clickedY = Mathf.FloorToInt(mouseWorldPos.y - halfConfHeight) + map.SizeY / 2;

        mapSelectElement.SetPos(clickedX, clickedY);
        if (Input.GetKeyDown(KeyCode.Escape))
        {
          // Escape puts the element back at the cell it was picked up from.
          clickedX = (int)startMovedPos.x;
          clickedY = (int)startMovedPos.y;
        }

        if (Input.GetKeyDown(KeyCode.Mouse0) || Input.GetKeyDown(KeyCode.Escape))
        {
          selectedData.x = clickedX;
          selectedData.y = clickedY;
          List<int> affectNodes = new List<int>();

          // If AddElement fails, the preview stays active and the element is still carried.
          if (map.AddElement(selectElementConfig.sid, caveSkin ? "Cave" : "Prison", clickedX, clickedY, mapSelectElement.Flip, mapSelectElement.Rotate, mapSelectElement.Nodes, affectNodes, selectedData, true))
          {
            for (int i = 0; i < affectNodes.Count; i++)
            {
              if (map.Doors[affectNodes[i]])
              {
                nodeViewer.SetNode(affectNodes[i], 2);
              }
              else
              {
                nodeViewer.SetNode(affectNodes[i], 1);
              }
            }

            nodeViewer.UpdateMesh();
            mapSelectElement.Release();
          }
        }

        if (Input.GetKeyDown(KeyCode.D))
        {
          if (mapSelectElement.Rotate == MapEData.ROTATE_0 || mapSelectElement.Rotate == MapEData.ROTATE_180)
          {
            mapSelectElement.Flip = mapSelectElement.Flip ^ MapEData.FLIP_X;
          }
          else
          {
            mapSelectElement.Flip = mapSelectElement.Flip ^ MapEData.FLIP_Y;
          }
        }

        if (Input.GetKeyDown(KeyCode.A))
        {
          if (mapSelectElement.Rotate == MapEData.ROTATE_0 || mapSelectElement.Rotate == MapEData.ROTATE_180)
          {
            mapSelectElement.Flip = mapSelectElement.Flip ^ MapEData.FLIP_Y;
          }
          else
          {
            mapSelectElement.Flip = mapSelectElement.Flip ^ MapEData.FLIP_X;
          }
        }

        if (Input.GetKeyDown(KeyCode.W))
        {
          int nr = mapSelectElement.Rotate;
          nr++;
          if (nr > MapEData.ROTATE_270)
            nr = 0;
          mapSelectElement.Rotate = nr;
        }
      }
      else
      {
        if (Input.GetKeyDown(KeyCode.Mouse0))
        {
          Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
          int layerMask = int.MinValue;
          RaycastHit2D hit = Physics2D.GetRayIntersection(ray, Mathf.Infinity, layerMask);
          if (null != hit && null != hit.collider)
          {
            Debug.Log("Hit " + hit.collider.gameObject.name);
            CAMapElement _element = hit.collider.gameObject.GetComponent<CAMapElement>();
            if (null == _element)
            {
              _element = hit.collider.transform.parent.gameObject.GetComponent<CAMapElement>();
            }
            if (null != _element)
            {
              selectElementConfig = Configs.MapElement(_element.nodeData.sid);
              selectedData = _element.nodeData;
              mapSelectElement.Release();
              mapSelectElement.Init(selectElementConfig, _element.nodeData, map);
              // startMovedPos is the fallback cell used by Escape and by RestoreMovedElement.
              startMovedPos = new Vector2(_element.nodeData.x, _element.nodeData.y);
              // The same click is still down this frame, so ProcessModeRemove removes the element
              // at the cell under the cursor; from here on the preview carries its data.
              ProcessModeRemove();
            }
          }
        }
      }
    }

    public void OnElementTriggerChanged(string _v)
    {
      // Reads the input field rather than the passed value, then redraws the element's content;
      // SelectElement must have run first.
      selectedElement.nodeData.trigger = ifElTrigger.text;
      selectedElement.ShowContent(true);
    }
    public void OnElementTriggerValueChanged(string _v)
    {
      // Unlike a trigger change, a value change does not redraw the element.
      selectedElement.nodeData.triggerValue = ifElTriggerValue.text;
    }

    Vector3 oldMousePos;
    private void Update()
    {
      // While the pointer is over UI, all editor input is skipped, hotkeys included, so clicks on
      // panels never edit the map.
      if (EventSystem.current.IsPointerOverGameObject())
      {
        return;
      }

      if (Input.GetKeyDown(KeyCode.Mouse1))
      {
        oldMousePos = Input.mousePosition;
      }
      if (Input.GetKey(KeyCode.Mouse1))
      {
        // Right-drag pans the camera opposite to the cursor at 0.025 world units per pixel, so the
        // map follows the mouse.
        Vector3 moveValue = Input.mousePosition - oldMousePos;
        oldMousePos = Input.mousePosition;
        Vector3 p = mainCamera.transform.position;
        float m = 0.025f;
        p.x -= moveValue.x * m;
        p.y -= moveValue.y * m;
        mainCamera.transform.position = p;
      }

      if (Input.GetKeyDown(KeyCode.Space))
      {
        SetModeRemove();
      }
      if (Input.GetKeyDown(KeyCode.E))
      {
        SetModeElementProp();
      }
      if (Input.GetKeyDown(KeyCode.Q))
      {
        SetModeAdd();
      }
      if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.S))
      {
        // The default name "test", or no name at all, opens the file dialog instead of saving
        // directly.
        if (string.IsNullOrEmpty(mapName) || mapName == "test")
        {
          Save();
        }
        else
        {
          GoSave();
        }
      }
      if (Input.GetKeyDown(KeyCode.Mouse2))
      {     
        SetModeMove();
      }

      // Recomputed every frame before dispatch, because every mode handler reads it.
      mouseWorldPos = Input.mousePosition;
      mouseWorldPos = mainCamera.ScreenToWorldPoint(mouseWorldPos);

      switch (mode)
      {
        case EMode.ModeAdd:
          ProcessModeAdd();
          break;

        case EMode.ModeRemove:
          ProcessModeRemove();
          break;

        case EMode.ModeElementProp:
          ProcessElementProp();
          break;

        case EMode.ModeMove:
          ProcessElementMove();
          break;
      }
    }
  }
}
