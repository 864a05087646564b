// Stand-in for the Unity engine's assets and Resources (UnityEngine core), written from the game's calls.
// Resources.Load finds a file under Application.dataPath/Resources with that path (any extension) and
// gives a blank asset of the asked type, or a TextAsset for text; no file gives null, as in Unity. An asset bundle
// file is a placeholder listing the names of its assets.
// Nothing is drawn or played: assets only keep their names and what is set on them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public class Texture : Object
	{
		public int width = 64, height = 64;
		public FilterMode filterMode;
		public TextureWrapMode wrapMode;
	}
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum TextureFormat { RGBA32 = 4, RGB24 = 3, ARGB32 = 5 }
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, Default = 7 }
	public enum RenderTextureReadWrite { Default, Linear, sRGB }

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
		internal Texture2D() { }
		/// <summary>
		/// SetPixel stores nothing and GetPixel always gives white, so in this stub a pixel read
		/// back never holds what was written, unlike Unity, which keeps the pixels set on the
		/// texture.
		/// </summary>
		public void SetPixel(int x, int y, Color c) { }
		public Color GetPixel(int x, int y) => Color.white;
		public void Apply() { }
		/// <summary>
		/// True for any non-empty bytes, without decoding them or changing width and height; Unity
		/// returns false for data it cannot decode and resizes the texture to the image.
		/// </summary>
		public bool LoadImage(byte[] data) => data != null && data.Length > 0;
		/// <summary>
		/// Always an empty array here, where Unity gives the PNG bytes of the texture.
		/// </summary>
		public byte[] EncodeToPNG() => new byte[0];
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth) { }
		public static RenderTexture active;
		public bool Create() => true;
		public void Release() { }
		public static RenderTexture GetTemporary(int width, int height, int depth = 0) => new RenderTexture(width, height, depth);
		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public class Sprite : Object
	{
		public Texture2D texture = new Texture2D();
		public Rect rect = new Rect(0, 0, 64, 64);
		public Vector2 pivot = new Vector2(32, 32);
		public float pixelsPerUnit = 100;
		/// <summary>
		/// Centred on the origin whatever the pivot, where Unity offsets the centre of a sprite's
		/// bounds by its pivot.
		/// </summary>
		public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
			new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
	}

	public class Shader : Object
	{
		static readonly System.Collections.Generic.Dictionary<string, object> globals = new System.Collections.Generic.Dictionary<string, object>();
		/// <summary>
		/// Any name gives a new shader here, where Unity returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };
		public static void SetGlobalTexture(string name, Texture value) => globals[name] = value;
		public static void SetGlobalFloat(string name, float value) => globals[name] = value;
		public static int PropertyToID(string name) => name.GetHashCode();
	}

	public class Material : Object
	{
		public Shader shader;
		public Color color = Color.white;
		public Texture mainTexture;
		public int renderQueue = 2000;
		readonly Dictionary<string, object> props = new Dictionary<string, object>();
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; color = source.color; mainTexture = source.mainTexture; props = new Dictionary<string, object>(source.props); name = source.name; }
		internal Material() { }
		public void SetFloat(string name, float value) => props[name] = value;
		public void SetFloat(int id, float value) => props[id.ToString()] = value;
		public float GetFloat(string name) => props.TryGetValue(name, out var v) && v is float f ? f : 0f;
		public void SetInt(string name, int value) => props[name] = value;
		public int GetInt(string name) => props.TryGetValue(name, out var v) && v is int i ? i : 0;
		public void SetColor(string name, Color value) { props[name] = value; if (name == "_Color") color = value; }
		public Color GetColor(string name) => props.TryGetValue(name, out var v) && v is Color c ? c : name == "_Color" ? color : Color.white;
		public void SetTexture(string name, Texture value) => props[name] = value;
		public Texture GetTexture(string name) => props.TryGetValue(name, out var v) ? v as Texture : null;
		public void SetVector(string name, Vector4 value) => props[name] = value;
		public void SetTextureOffset(string name, Vector2 value) => props[name + "_ST"] = value;
		public Vector2 GetTextureOffset(string name) => props.TryGetValue(name + "_ST", out var v) && v is Vector2 o ? o : Vector2.zero;
		/// <summary>
		/// True only for a name set on this material, where Unity answers from the properties its
		/// shader declares.
		/// </summary>
		public bool HasProperty(string name) => props.ContainsKey(name);
		public void EnableKeyword(string keyword) => props["kw:" + keyword] = true;
		public void DisableKeyword(string keyword) => props.Remove("kw:" + keyword);
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public int[] triangles = new int[0];
		public Vector2[] uv = new Vector2[0];
		public Color[] colors = new Color[0];
		public Rendering.IndexFormat indexFormat;
		public Bounds bounds;
		public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; colors = new Color[0]; }
		/// <summary>
		/// Does nothing, so bounds keep what was last assigned, where Unity computes them from the
		/// vertices.
		/// </summary>
		public void RecalculateBounds() { }
		public void RecalculateNormals() { }
	}

	public class Font : Object { }

	public class TextAsset : Object
	{
		readonly string m_Text;
		public TextAsset() : this("") { }
		public TextAsset(string text) { m_Text = text; }
		public string text => m_Text;
		public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(m_Text);
		public override string ToString() => m_Text;
	}

	public class AudioClip : Object
	{
		public float length = 1f;
		public int samples => (int)(length * frequency);
		public int frequency = 44100;
		public int channels = 2;
		public bool LoadAudioData() => true;
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object m_Asset;
		public Object asset => m_Asset;
	}

	/// <summary>A placeholder bundle file lists the names of the assets it holds, one a line; each gives a blank asset
	/// (an AudioClip: the game's bundle holds sounds), asked for by its name with or without the extension.</summary>
	public class AssetBundle : Object
	{
		string[] names = new string[0];
		public static AssetBundle LoadFromFile(string path) => File.Exists(path)
			? new AssetBundle { name = Path.GetFileName(path), names = File.ReadAllLines(path).Select(l => l.Trim().ToLowerInvariant()).Where(l => l.Length > 0).ToArray() } : null;
		public T LoadAsset<T>(string name) where T : Object => LoadAsset(name) as T;
		public string[] GetAllAssetNames() => names.ToArray();
		public Object LoadAsset(string name)
		{
			string key = name.ToLowerInvariant();
			return names.Any(n => n == key || Path.ChangeExtension(key, null) == n) ? new AudioClip { name = Path.GetFileNameWithoutExtension(key) } : null;
		}
		public void Unload(bool unloadAllLoadedObjects) { }
	}

	public static class Resources
	{
		static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
		static readonly string[] textExtensions = { ".txt", ".json", ".csv", ".xml", ".bytes", ".html", ".htm", ".yaml", ".fnt" };

		static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();
		static string Root => Path.Combine(Application.dataPath, "Resources");

		/// <summary>Registers the builder of a prefab that Load gives for <paramref name="path"/> (not a Unity
		/// member: the Player and the tests make the prefabs whose components the code needs, as scenes).
		/// The objects it makes sit in no scene and get no lifecycle calls, as a prefab asset.</summary>
		public static void RegisterPrefab(string path, Func<GameObject> build)
		{
			prefabs[path] = build;
			cache.Remove((path, typeof(GameObject)));
		}
		/// <summary>Forgets the loaded assets and the registered prefabs (for tests).</summary>
		public static void Reset() { prefabs.Clear(); cache.Clear(); }

		static GameObject BuildPrefab(string path)
		{
			if (cache.TryGetValue((path, typeof(GameObject)), out var hit) && Object.Alive(hit)) return (GameObject)hit;
			bool outer = EngineLoop.buildingAsset;
			EngineLoop.buildingAsset = true;
			try
			{
				var go = prefabs[path]();
				cache[(path, typeof(GameObject))] = go;
				return go;
			}
			finally { EngineLoop.buildingAsset = outer; }
		}

		static string FindFile(string path)
		{
			var full = Path.Combine(Root, path.Replace('\\', '/'));
			var dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			var name = Path.GetFileName(full);
			return Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == name && !f.EndsWith(".meta")).OrderBy(f => f).FirstOrDefault();
		}

		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path) => Load(path, typeof(Object));
		public static Object Load(string path, Type type)
		{
			if (prefabs.ContainsKey(path) && (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
			{
				var prefab = BuildPrefab(path);
				return typeof(Component).IsAssignableFrom(type) ? prefab.GetComponent(type) : prefab;
			}
			var file = FindFile(path);
			if (file == null) return null;
			if (cache.TryGetValue((file, type), out var hit) && Object.Alive(hit)) return hit;
			var asset = Make(file, type);
			if (asset != null) cache[(file, type)] = asset;
			return asset;
		}

		static Object Make(string file, Type type)
		{
			var name = Path.GetFileNameWithoutExtension(file);
			var ext = Path.GetExtension(file).ToLowerInvariant();
			bool text = textExtensions.Contains(ext);
			if (type == typeof(Object)) type = text ? typeof(TextAsset) : ext == ".prefab" || ext == "" ? typeof(GameObject) : ext == ".mat" ? typeof(Material) : typeof(Texture2D);
			if (type == typeof(TextAsset)) return text ? new TextAsset(File.ReadAllText(file)) { name = name } : null;
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				// A prefab: a placeholder object that sits in no scene, so it gets no lifecycle calls.
				var go = new GameObject(name, null, new Type[0]);
				if (type == typeof(GameObject)) return go;
				// A component type the placeholder lacks is added to it, where Unity returns null
				// when the prefab has no such component.
				return go.GetComponent(type) ?? go.AddComponent(type);
			}
			if (!typeof(Object).IsAssignableFrom(type) || type.IsAbstract) return null;
			var asset = (Object)Activator.CreateInstance(type, true);
			asset.name = name;
			return asset;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			var dir = Path.Combine(Root, path);
			if (!Directory.Exists(dir)) return new T[0];
			return Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta"))
				.Select(f => Load<T>(Path.Combine(path, Path.GetFileNameWithoutExtension(f)))).Where(a => a != null).ToArray();
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			// The asset loads at once and the request is already done when returned, where Unity's
			// request finishes on a later frame.
			var req = new ResourceRequest { m_Asset = Load(path, type) };
			req.SetDone();
			return req;
		}
		public static void UnloadAsset(Object assetToUnload) { }
		public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.SetDone(); return op; }
	}
}

namespace UnityEngine.Rendering
{
	public enum IndexFormat { UInt16, UInt32 }
}
