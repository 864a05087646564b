// Stand-in for the Unity engine's render, animation and 2D physics components (UnityEngine core:
// Camera, Renderer and its kinds, TextMesh, Animator, ParticleSystem, Canvas, Collider2D, Physics2D),
// written from the game's calls. They keep the state set on them and draw nothing. Cameras are
// orthographic for the screen-to-world maths; Physics2D hits enabled BoxCollider2D by their boxes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		/// <summary>
		/// With no enabled camera tagged MainCamera this falls back to the first enabled camera,
		/// whereas Unity returns null.
		/// </summary>
		public static Camera main => allCameras.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? allCameras.FirstOrDefault();
		public static Camera[] allCameras => Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();
		public float orthographicSize = 5f;
		public bool orthographic = true;
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f, farClipPlane = 1000f;
		public float depth;
		public int cullingMask = -1;
		public Color backgroundColor = Color.black;
		public CameraClearFlags clearFlags;
		public RenderTexture targetTexture;
		public Rect rect = new Rect(0, 0, 1, 1);
		public float aspect => (float)Screen.width / Screen.height;
		public int pixelWidth => Screen.width;
		public int pixelHeight => Screen.height;
		float UnitsPerPixel => orthographicSize * 2f / Screen.height;

		/// <summary>
		/// Always orthographic here: the orthographic flag, fieldOfView, rotation and rect play no
		/// part. The screen maps to a box 2 × orthographicSize high around the camera's x and y, so
		/// at 1080 pixels and size 5 a pixel is 10/1080 units. Unity projects through the camera's
		/// own settings.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			var c = transform.position;
			return new Vector3(c.x + (p.x - Screen.width / 2f) * UnitsPerPixel, c.y + (p.y - Screen.height / 2f) * UnitsPerPixel, c.z + p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			var c = transform.position;
			return new Vector3((p.x - c.x) / UnitsPerPixel + Screen.width / 2f, (p.y - c.y) / UnitsPerPixel + Screen.height / 2f, p.z - c.z);
		}
		public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);
		public Vector3 ViewportToWorldPoint(Vector3 p) => ScreenToWorldPoint(new Vector3(p.x * Screen.width, p.y * Screen.height, p.z));
		public Vector3 WorldToViewportPoint(Vector3 p) { var s = WorldToScreenPoint(p); return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z); }
		public Ray ScreenPointToRay(Vector3 p) { var w = ScreenToWorldPoint(p); w.z = transform.position.z; return new Ray(w, Vector3.forward); }
		/// <summary>
		/// Draws nothing, while Unity renders the camera here.
		/// </summary>
		public void Render() { }
	}
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	public struct Ray
	{
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
		public Vector3 GetPoint(float distance) => origin + direction * distance;
	}

	public struct LayerMask
	{
		/// <summary>
		/// Only Unity's built-in layers up to UI are named. NameToLayer gives -1 for a layer named
		/// in a project, unlike Unity.
		/// </summary>
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
		public int value;
		public static implicit operator int(LayerMask m) => m.value;
		public static implicit operator LayerMask(int v) => new LayerMask { value = v };
		public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
		public static string LayerToName(int layer) => layer >= 0 && layer < names.Length ? names[layer] : "";
		public static int GetMask(params string[] layerNames) => layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | 1 << l);
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;
		Material m_Material;
		public Material material { get => m_Material ?? (m_Material = sharedMaterial != null ? new Material(sharedMaterial) : new Material()); set => m_Material = value; }
		/// <summary>
		/// One slot only: the getter returns a single material and the setter keeps the first
		/// entry, where Unity keeps one per sub-mesh.
		/// </summary>
		public Material[] materials { get => new[] { material }; set => m_Material = value.FirstOrDefault(); }
		public Material[] sharedMaterials { get => new[] { sharedMaterial }; set => sharedMaterial = value.FirstOrDefault(); }
		public int sortingOrder;
		public string sortingLayerName = "Default";
		public int sortingLayerID;
		public bool isVisible => enabled && gameObject.activeInHierarchy;
		/// <summary>
		/// A unit box at the object's position, not the world bounds of the drawn geometry as in
		/// Unity.
		/// </summary>
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.one);
		MaterialPropertyBlock block;
		public void SetPropertyBlock(MaterialPropertyBlock properties) => block = properties?.Copy();
		public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.Clear(); if (block != null) dest.CopyFrom(block); }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
		public bool flipX, flipY;
		public Vector2 size = Vector2.one;
		/// <summary>The sprite's extent in the object's scale, as the engine gives it; without a sprite, a unit box.</summary>
		public override Bounds bounds => sprite == null ? base.bounds : new Bounds(transform.position, Vector3.Scale(sprite.bounds.size, transform.lossyScale));
	}
	public class MeshRenderer : Renderer { }
	public class ParticleSystemRenderer : Renderer { }
	public class LineRenderer : Renderer { public int positionCount; }
	public class MeshFilter : Component { public Mesh mesh = new Mesh(); public Mesh sharedMesh; }

	public class MaterialPropertyBlock
	{
		readonly Dictionary<int, object> values = new Dictionary<int, object>();
		internal MaterialPropertyBlock Copy() { var b = new MaterialPropertyBlock(); b.CopyFrom(this); return b; }
		internal void CopyFrom(MaterialPropertyBlock o) { foreach (var kv in o.values) values[kv.Key] = kv.Value; }
		public bool isEmpty => values.Count == 0;
		public void Clear() => values.Clear();
		public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
		public void SetFloat(int id, float value) => values[id] = value;
		public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
		public float GetFloat(int id) => values.TryGetValue(id, out var v) && v is float f ? f : 0f;
		public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
		public void SetColor(int id, Color value) => values[id] = value;
		public Color GetColor(int id) => values.TryGetValue(id, out var v) && v is Color c ? c : Color.clear;
		public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
		public void SetTexture(int id, Texture value) => values[id] = value;
		public void SetVector(string name, Vector4 value) => values[Shader.PropertyToID(name)] = value;
		public void SetVector(int id, Vector4 value) => values[id] = value;
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum TextAlignment { Left, Center, Right }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	public class TextMesh : Component
	{
		public string text = "";
		public Color color = Color.white;
		public int fontSize;
		public float characterSize = 1f;
		public float lineSpacing = 1f;
		public TextAnchor anchor;
		public TextAlignment alignment;
		public FontStyle fontStyle;
		public Font font;
		public bool richText = true;
	}

	public struct AnimatorStateInfo
	{
		public float length, normalizedTime;
		/// <summary>
		/// Always false here, unlike Unity, which compares the name with the current state.
		/// </summary>
		public bool IsName(string name) => false;
	}

	public class RuntimeAnimatorController : Object { }

	/// <summary>Keeps parameters and the last played state; no state machine runs.</summary>
	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		public RuntimeAnimatorController runtimeAnimatorController;
		public float speed = 1f;
		public bool applyRootMotion;
		public string lastPlayed;
		public void SetBool(string name, bool value) => parameters[name] = value;
		public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
		public void SetFloat(string name, float value) => parameters[name] = value;
		public float GetFloat(string name) => parameters.TryGetValue(name, out var v) && v is float f ? f : 0f;
		public void SetInteger(string name, int value) => parameters[name] = value;
		public int GetInteger(string name) => parameters.TryGetValue(name, out var v) && v is int i ? i : 0;
		public void SetTrigger(string name) => parameters[name] = true;
		public void ResetTrigger(string name) => parameters.Remove(name);
		public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => lastPlayed = stateName;
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f) => lastPlayed = stateNameHash.ToString();
		public void Rebind() { }
		/// <summary>The last played state, lasting <see cref="stateLength"/> seconds (there are no clips here).</summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { length = stateLength };
		public float stateLength = 1f;
		/// <summary>
		/// Empty. Nothing advances, unlike Unity's manual animator update.
		/// </summary>
		public void Update(float deltaTime) { }
		/// <summary>
		/// Uses string.GetHashCode, which can differ between runs on runtimes that randomize string
		/// hashes. Unity's hash stays the same.
		/// </summary>
		public static int StringToHash(string name) => name.GetHashCode();
	}

	/// <summary>Plays nothing: Play and Stop only switch isPlaying.</summary>
	public class ParticleSystem : Component
	{
		bool playing;
		public bool isPlaying => playing;
		public bool isStopped => !playing;
		public bool isPaused { get; private set; }
		/// <summary>
		/// Always zero, since nothing is emitted.
		/// </summary>
		public int particleCount => 0;
		public float time;
		public MainModule main => new MainModule(this);
		public EmissionModule emission => new EmissionModule(this);
		internal float duration = 1f, simulationSpeed = 1f;
		internal bool loop = true, emissionEnabled = true;
		internal Color startColor = Color.white;
		public void Play() => Play(true);
		public void Play(bool withChildren) { playing = true; isPaused = false; if (withChildren) foreach (var p in Children()) p.playing = true; }
		public void Stop() => Stop(true);
		public void Stop(bool withChildren) { playing = false; if (withChildren) foreach (var p in Children()) p.playing = false; }
		/// <summary>
		/// Pauses only this system, while Unity's Pause() also pauses the children.
		/// </summary>
		public void Pause() { isPaused = true; playing = false; }
		public void Clear() { }
		public void Simulate(float t) { time = t; }
		public void Emit(int count) { }
		IEnumerable<ParticleSystem> Children() => GetComponentsInChildren<ParticleSystem>(true).Where(p => p != this);
		public struct MainModule
		{
			readonly ParticleSystem ps;
			internal MainModule(ParticleSystem ps) { this.ps = ps; }
			public float duration { get => ps.duration; set => ps.duration = value; }
			public bool loop { get => ps.loop; set => ps.loop = value; }
			public float simulationSpeed { get => ps.simulationSpeed; set => ps.simulationSpeed = value; }
			public MinMaxGradient startColor { get => ps.startColor; set => ps.startColor = value.color; }
		}
		public struct EmissionModule
		{
			readonly ParticleSystem ps;
			internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
			public bool enabled { get => ps.emissionEnabled; set => ps.emissionEnabled = value; }
		}
		public struct MinMaxGradient
		{
			public Color color;
			public MinMaxGradient(Color color) { this.color = color; }
			public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient(c);
		}
	}

	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

	public class Canvas : Behaviour
	{
		public RenderMode renderMode;
		public Camera worldCamera;
		public string sortingLayerName = "Default";
		public int sortingOrder;
		public bool overrideSorting;
		public float planeDistance = 100f;
		public float scaleFactor = 1f;
		public float referencePixelsPerUnit = 100f;
		public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
		public Canvas rootCanvas { get { var c = this; for (var t = transform.parent; t != null; t = t.parent) { var p = t.GetComponent<Canvas>(); if (p != null) c = p; } return c; } }
		/// <summary>
		/// Empty, while Unity recomputes canvas layouts here.
		/// </summary>
		public static void ForceUpdateCanvases() { }
	}

	public static class RectTransformUtility
	{
		/// <summary>Screen point to a point local to the rectangle, through the camera's orthographic mapping.</summary>
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			var world = cam != null ? cam.ScreenToWorldPoint(screenPoint) : (Vector3)screenPoint;
			localPoint = rect.InverseTransformPoint(world);
			// Always true here. Unity returns false when the screen point's ray misses the
			// rectangle's plane.
			return true;
		}
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam = null)
		{
			ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var p);
			return rect.rect.Contains(p);
		}
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool interactable = true;
		public bool blocksRaycasts = true;
		public bool ignoreParentGroups;
	}

	public class Collider2D : Behaviour
	{
		public Vector2 offset;
		public bool isTrigger;
		/// <summary>
		/// A collider type without an override never hits here.
		/// </summary>
		internal virtual bool Contains(Vector2 p) => false;
		public bool OverlapPoint(Vector2 point) => Contains(point);
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
		internal override bool Contains(Vector2 p)
		{
			var local = (Vector2)transform.InverseTransformPoint(p) - offset;
			return Mathf.Abs(local.x) <= size.x / 2 && Mathf.Abs(local.y) <= size.y / 2;
		}
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
		internal override bool Contains(Vector2 p) => ((Vector2)transform.InverseTransformPoint(p) - offset).magnitude <= radius;
	}

	public struct RaycastHit2D
	{
		public Collider2D collider;
		public Vector2 point;
		public float distance;
		public Transform transform => collider != null ? collider.transform : null;
		public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
	}

	public static class Physics2D
	{
		public const int DefaultRaycastLayers = -5;
		public static bool queriesHitTriggers = true;

		/// <summary>
		/// isTrigger and queriesHitTriggers play no part. In Unity, triggers are skipped when
		/// queriesHitTriggers is false.
		/// </summary>
		static IEnumerable<Collider2D> Colliders(int layerMask) =>
			Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);

		/// <summary>The first enabled collider (nearest the ray's origin in z) whose box holds the ray's point.</summary>
		public static RaycastHit2D GetRayIntersection(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			// Only the origin's x and y are tested; the ray's direction and the distance argument
			// are ignored.
			var p = (Vector2)ray.origin;
			var hit = Colliders(layerMask).Where(c => c.Contains(p)).OrderBy(c => c.transform.position.z).FirstOrDefault();
			return new RaycastHit2D { collider = hit, point = p, distance = hit == null ? 0 : Mathf.Abs(hit.transform.position.z - ray.origin.z) };
		}
		public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			var p = (Vector2)ray.origin;
			// Each hit keeps distance 0, while Unity fills it in.
			return Colliders(layerMask).Where(c => c.Contains(p)).Select(c => new RaycastHit2D { collider = c, point = p }).ToArray();
		}
		public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers) => Colliders(layerMask).FirstOrDefault(c => c.Contains(point));
	}
}
