/*
 * Drives the map camera rig each frame through Process. A small state machine moves a target
 * position either by mouse drag with momentum or by a delayed, eased glide to a point, while a
 * separate half-second eased zoom slides the camera along its initial look direction. The position
 * is then clamped inside the sprite bounds given to GetBorders, and the viewport rect is refitted
 * to a UI zone. Init must run first to capture the look direction, and GetBorders must run before
 * Process.
 */
using System;
using UnityEngine;

namespace Garvador.Map
{
  public class CAMapCamera : MonoBehaviour
  {
    private enum EMoveTo
    {
      None,
      Delay,
      MoveProcess,
      ManualControl,
      FollowUser,
    }

    private const float posZ = 0.0f;
    private const float zoomNear = 35.0f;
    private const float zoomFar = 60.0f;

    public Camera uCamera;
    public Transform uTransform;
    public RectTransform uiDrawMapZone;

    private Vector3 pos = Vector3.zero;
    private Vector3 moveForce = Vector3.zero;

    EMoveTo moveTo;
    float moveDelay;
    Vector3 moveFromPoint;
    Vector3 moveToPoint;
    float moveProcess;
    float moveSpeed;
    
    private float zoom = 1.0f;

    bool bZoomProcess;
    float fZoomProcess;
    float fZoomFrom;
    float fZoomTo;

    private Vector3 lookDir;
    private Vector2 downBorders;
    private Vector2 upBorders;
    
    public void Init()
    {
      // The camera's starting local offset fixes the zoom axis; zoom is the distance along it, so
      // SetZoom(35) places the camera 35 units out along that line.
      lookDir = uCamera.transform.localPosition;
      zoom = lookDir.magnitude;
      lookDir.Normalize();

      SetZoom(zoomNear);
    }

    public void GetBorders(SpriteRenderer obj)
    {
      downBorders = obj.bounds.min;
      upBorders = obj.bounds.max;
    }
    
    /// <summary>
    /// Converts the UI zone into a normalized viewport rect, treating UI coordinates as measured
    /// from screen centre at a 1920×1080 reference stretched to the screen aspect. Example:
    /// 2560×1080 gives aspect 2.37, so refRes is 2560×1080 and a 960-wide zone gets width 0.375.
    /// </summary>
    public void UpdateViewport()
    {
      Vector3[] v = new Vector3[4];
      uiDrawMapZone.GetWorldCorners(v);
      Rect r = uiDrawMapZone.rect;
      Vector2 sadPos = ((uiDrawMapZone.parent as RectTransform).anchoredPosition);
      float aspect = (float)Screen.width / (float)Screen.height;
      float refAspect = 16.0f / 9.0f;
      Vector2 refRes;
      if (aspect > refAspect)
      {
        refRes = new Vector2()
        {
          x = 1080.0f * aspect,
          y = 1080
        };
      }
      else
      {
        refRes = new Vector2()
        {
          x = 1920,
          y = 1920 / aspect
        };
      }

      Vector2 normSize = new Vector2()
      {
        x = r.width / refRes.x,
        y = r.height / refRes.y,
      };
      Vector2 resultPos = new Vector2()
      {
        x = (r.min.x + sadPos.x + uiDrawMapZone.anchoredPosition.x) / refRes.x + 0.5f,
        y = (r.min.y + uiDrawMapZone.anchoredPosition.y + sadPos.y) / refRes.y + 0.5f
      };
      Rect r1 = new Rect(resultPos, normSize);
      uCamera.rect = r1;
    }
    public void SetZoom(float _zoom)
    {
      zoom = _zoom;
      Vector3 dir = lookDir;
      dir *= zoom;
      uCamera.transform.localPosition = dir;
    }
    /// <summary>
    /// Ignored while a zoom is running, so a second request cannot restart it partway through.
    /// </summary>
    public void ZoomGoNear()
    {
      if (bZoomProcess) return;
      bZoomProcess = true;
      fZoomProcess = 0.0f;
      fZoomFrom = zoom;
      fZoomTo = zoomNear;
    }
    public void ZoomGoFar()
    {
      if (bZoomProcess) return;
      bZoomProcess = true;
      fZoomProcess = 0.0f;
      fZoomFrom = zoom;
      fZoomTo = zoomFar;
    }
    public void SetPos(float _x, float _y)
    {
      pos = new Vector3(_x, _y, posZ);
      moveTo = EMoveTo.None;
    }
    /// <summary>
    /// Only starts from idle, and records the mouse position so the first drag frame adds no jump.
    /// </summary>
    public void StartManualControl()
    {
      if (moveTo == EMoveTo.None)
      {
        moveTo = EMoveTo.ManualControl;
        oldMousePos = Input.mousePosition;
      }
    }
    public void MoveToAfterDelay(float _x, float _y)
    {
      moveForce = Vector3.zero;
      moveFromPoint = pos;
      moveToPoint = new Vector3(_x, _y, posZ);
      moveProcess = 0.0f;
      moveSpeed = 0.0f;
      moveDelay = 0.25f;
      moveTo = EMoveTo.Delay;
    }

    private Vector3 oldMousePos;
    public void Process(float _dt)
    {
      bool bProcessMoveForce = false;
      if (moveTo == EMoveTo.ManualControl)
      {
        if (Input.GetKeyUp(KeyCode.Mouse0))
        {
          moveTo = EMoveTo.None;
        }

        bProcessMoveForce = true;
        // Dragging moves the target opposite to the cursor, scaled by zoom: at zoom 35 a 10-pixel
        // drag adds 3.5 to the velocity.
        Vector3 moveRaw = oldMousePos - Input.mousePosition;
        oldMousePos = Input.mousePosition;
        Vector3 move = moveRaw * zoom * 0.01f;
        moveForce += move;
      }
      else if (moveTo == EMoveTo.Delay)
      {
        moveDelay -= _dt;
        if (moveDelay <= 0.0f)
        { 
          moveTo = EMoveTo.MoveProcess;
        }
      }
      else if (moveTo == EMoveTo.MoveProcess)
      {
        // Speed ramps up by one unit per second to a cap of 1.5, and progress is eased with a
        // sine, so the glide ends gently.
        moveSpeed += _dt * 1.0f;
        if (moveSpeed >= 1.5f) moveSpeed = 1.5f;

        moveProcess += _dt * moveSpeed;
        if (moveProcess >= 1.0f)
        {
          moveProcess = 1.0f;
          moveTo = EMoveTo.None;
        }
        float t = Mathf.Sin(moveProcess * Mathf.PI * 0.5f);
        pos = Vector3.Lerp(moveFromPoint, moveToPoint, t);
      }
      else
      {
        // The idle state also applies moveForce, so a drag keeps gliding after release until it
        // decays.
        bProcessMoveForce = true;
      }

      if (bProcessMoveForce)
      {
        Vector3 moveReal = moveForce * _dt;
        pos += moveReal;

        // Each frame keeps 1 - 8·dt of the velocity: at 60 fps about 87% remains, and a dt of 1/8
        // s or more stops it outright.
        float t = _dt * 8.0f;
        if (t > 1.0f) t = 1.0f;
        moveForce = moveForce * (1.0f - t);
      }

      if (bZoomProcess)
      {
        fZoomProcess += _dt * 2.0f;
        if (fZoomProcess >= 1.0f)
        {
          fZoomProcess = 1.0f;
          bZoomProcess = false;
        }

        float t = Mathf.Sin(fZoomProcess * Mathf.PI * 0.5f);
        SetZoom(Mathf.Lerp(fZoomFrom, fZoomTo, t));
      }

      // The margin grows with zoom and aspect, so wider or farther views are held further from the
      // edges.
      Vector2 border = new Vector2(uCamera.aspect, 1.0f) * (zoom * uCamera.orthographicSize / 70.0f);
      uTransform.localPosition = GetClampedVector3(pos,
        downBorders + border, upBorders - border);

      UpdateViewport();
    }

    private Vector3 GetClampedVector3(Vector3 value, Vector2 min, Vector2 max)
    {
      return new Vector3(Mathf.Clamp(value.x, min.x, max.x),
          Mathf.Clamp(value.y, min.y, max.y), value.z);
    }
  }
}
