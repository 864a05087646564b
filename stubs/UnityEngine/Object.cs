// Stand-in for the Unity engine's object model (UnityEngine core: Object, GameObject, Component,
// Behaviour, MonoBehaviour), written from the game's calls: plain, in memory, no rendering.
// Lifecycle, coroutines, Invoke and the frame loop are in EngineLoop.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

	public class Object
	{
		static int nextId;
		internal readonly int instanceId = ++nextId;
		internal bool isDestroyed;
		string m_Name = "";
		public HideFlags hideFlags;

		public string name { get => GetName(); set => SetName(value ?? ""); }
		internal virtual string GetName() => m_Name;
		internal virtual void SetName(string value) => m_Name = value;

		public int GetInstanceID() => instanceId;
		public override int GetHashCode() => instanceId;
		public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);
		public override string ToString() => Alive(this) ? $"{name} ({GetType().FullName})" : "null";

		internal static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.isDestroyed;

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = !Alive(x), yNull = !Alive(y);
			if (xNull || yNull) return xNull && yNull;
			return ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) => !(x == y);
		public static implicit operator bool(Object o) => Alive(o);

		public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null);
		public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, null);
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Clone(original, parent, instantiateInWorldSpace, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, false, (position, rotation));
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Clone(original, parent, false, (position, rotation));
		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

		/// <summary>Takes effect at the end of the frame (or after <paramref name="t"/> seconds), as in Unity.</summary>
		public static void Destroy(Object obj, float t = 0f) => EngineLoop.QueueDestroy(obj, t);
		/// <summary>
		/// allowDestroyingAssets is ignored, so the object is destroyed either way; Unity refuses
		/// to destroy an asset unless that argument is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) => EngineLoop.DestroyNow(obj);
		public static void DontDestroyOnLoad(Object target) => EngineLoop.KeepOnLoad(target);

		public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
		public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (var go in EngineLoop.SceneObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (var c in go.components)
					if (type.IsInstanceOfType(c)) found.Add(c);
			}
			return found.ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal Transform m_Transform;
		bool m_Active = true;
		/// <summary>The scene a root object belongs to; null for assets loaded by Resources (prefabs).</summary>
		internal SceneManagement.SceneData sceneData;
		/// <summary>
		/// Any int is kept here; Unity rejects a layer outside 0 to 31 and reports an error.
		/// </summary>
		public int layer;
		/// <summary>
		/// Any string can be assigned here, whether through this field or through Component.tag;
		/// Unity reports an error when the tag is not defined in the project's tag list.
		/// </summary>
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] components) : this(name, EngineLoop.SceneForNewObjects, components) { }
		internal GameObject(string name, SceneManagement.SceneData scene, params Type[] components)
		{
			this.name = name;
			bool rect = components.Contains(typeof(RectTransform));
			m_Transform = rect ? new RectTransform() : new Transform();
			m_Transform.m_GameObject = this;
			this.components.Add(m_Transform);
			sceneData = scene;
			scene?.roots.Add(this);
			foreach (var t in components)
				if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
		}

		public Transform transform => m_Transform;
		public GameObject gameObject => this;
		public bool activeSelf => m_Active;
		public bool activeInHierarchy => m_Active && (m_Transform.parent is null ? sceneData != null : m_Transform.parent.gameObject.activeInHierarchy);
		public bool isStatic;
		public SceneManagement.Scene scene => new SceneManagement.Scene(transform.root.gameObject.sceneData);
		/// <summary>
		/// This is a plain string comparison, so an undefined tag just gives false, whereas Unity
		/// reports an error for it.
		/// </summary>
		public bool CompareTag(string t) => tag == t;

		internal void SetActiveRaw(bool value) => m_Active = value;
		public void SetActive(bool value)
		{
			if (m_Active == value) return;
			bool was = activeInHierarchy;
			m_Active = value;
			if (was != activeInHierarchy) EngineLoop.ActiveChanged(this, !was);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (t != null && GetComponent(t) == null) AddComponent(t);
			if (type == typeof(RectTransform))
				return m_Transform is RectTransform rt ? rt : ToRectTransform();
			if (type == typeof(Transform)) return m_Transform;
			var c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = this;
			components.Add(c);
			if (c is Behaviour b && activeInHierarchy) EngineLoop.Activated(b);
			return c;
		}

		RectTransform ToRectTransform()
		{
			var old = m_Transform;
			var rt = new RectTransform { m_GameObject = this };
			rt.CopyFrom(old);
			foreach (var child in rt.children) child.m_Parent = rt;
			if (old.m_Parent is object) old.m_Parent.children[old.m_Parent.children.IndexOf(old)] = rt;
			components[components.IndexOf(old)] = rt;
			m_Transform = rt;
			old.isDestroyed = true;
			return rt;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.isDestroyed && type.IsInstanceOfType(c));
		public Component GetComponent(string type) => components.FirstOrDefault(c => !c.isDestroyed && c.GetType().Name == type);
		public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
		public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();
		public Component[] GetComponents(Type type) => components.Where(c => !c.isDestroyed && type.IsInstanceOfType(c)).ToArray();
		public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
		public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public Component GetComponentInChildren(Type type, bool includeInactive = false) => GetComponentsInChildren(type, includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { result.Clear(); result.AddRange(GetComponentsInChildren<T>(includeInactive)); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			var list = new List<Component>();
			void Walk(GameObject go)
			{
				if (!includeInactive && !go.activeInHierarchy) return;
				list.AddRange(go.GetComponents(type));
				foreach (var child in go.m_Transform.children.ToArray()) Walk(child.gameObject);
			}
			Walk(this);
			return list.ToArray();
		}
		public T GetComponentInParent<T>(bool includeInactive = false) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			for (var t = m_Transform; t is object; t = t.m_Parent)
				if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
			return list.ToArray();
		}

		/// <summary>
		/// options is ignored, so with RequireReceiver and no component that has the method,
		/// nothing is reported, whereas Unity logs an error.
		/// </summary>
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			foreach (var c in components.OfType<MonoBehaviour>().ToArray()) EngineLoop.CallByName(c, methodName, value);
		}
		/// <summary>
		/// options is ignored here as in SendMessage, so a missing receiver goes unreported, unlike
		/// in Unity.
		/// </summary>
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			foreach (var c in GetComponentsInChildren<MonoBehaviour>()) EngineLoop.CallByName(c, methodName, value);
		}

		/// <summary>An active object by name, or by a path of names joined with '/' that ends at it
		/// (a leading '/' ties the path to a root object).</summary>
		public static GameObject Find(string name)
		{
			bool rooted = name.StartsWith("/");
			var parts = name.Trim('/').Split('/');
			foreach (var go in EngineLoop.SceneObjects())
			{
				if (!go.activeInHierarchy) continue;
				var t = go.transform;
				int i = parts.Length - 1;
				for (; i >= 0 && t != null && t.name == parts[i]; i--) t = t.parent;
				if (i < 0 && (!rooted || t == null)) return go;
			}
			return null;
		}
		public static GameObject FindWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
		public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
		public static GameObject[] FindGameObjectsWithTag(string tag) => EngineLoop.SceneObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Component : Object
	{
		internal GameObject m_GameObject;
		public GameObject gameObject => m_GameObject;
		public Transform transform => m_GameObject?.transform;
		public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
		internal override string GetName() => m_GameObject?.name ?? base.GetName();
		internal override void SetName(string value) { if (m_GameObject is object) m_GameObject.name = value; else base.SetName(value); }
		public bool CompareTag(string t) => m_GameObject.CompareTag(t);

		public T GetComponent<T>() => m_GameObject.GetComponent<T>();
		public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
		public Component GetComponent(string type) => m_GameObject.GetComponent(type);
		public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
		public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
		public Component[] GetComponents(Type type) => m_GameObject.GetComponents(type);
		public void GetComponents<T>(List<T> results) => m_GameObject.GetComponents(results);
		public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
		public Component GetComponentInChildren(Type type, bool includeInactive = false) => m_GameObject.GetComponentInChildren(type, includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) => m_GameObject.GetComponentsInChildren(includeInactive, result);
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => m_GameObject.GetComponentsInChildren(type, includeInactive);
		public T GetComponentInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentInParent<T>(includeInactive);
		public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentsInParent<T>(includeInactive);
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => m_GameObject.SendMessage(methodName, value, options);
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => m_GameObject.BroadcastMessage(methodName, value, options);
	}

	public class Behaviour : Component
	{
		internal bool m_Enabled = true, awoken, started, enableCalled;
		public bool enabled
		{
			get => m_Enabled;
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (this is MonoBehaviour mb && m_GameObject is object && m_GameObject.activeInHierarchy && !isDestroyed)
				{
					if (value) EngineLoop.Activated(this);
					else EngineLoop.Deactivated(mb, false);
				}
			}
		}
		public bool isActiveAndEnabled => m_Enabled && m_GameObject is object && m_GameObject.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		public bool useGUILayout = true;
		public static void print(object message) => Debug.Log(message);

		public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);
		public Coroutine StartCoroutine(string methodName, object value = null) => EngineLoop.StartCoroutine(this, (IEnumerator)EngineLoop.CallByName(this, methodName, value));
		public void StopCoroutine(Coroutine routine) => EngineLoop.StopCoroutines(this, c => c == routine);
		public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCoroutines(this, c => c.root == routine);
		public void StopCoroutine(string methodName) => EngineLoop.StopCoroutines(this, c => c.methodName == methodName);
		public void StopAllCoroutines() => EngineLoop.StopCoroutines(this, c => true);

		public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time, -1f);
		public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.AddInvoke(this, methodName, time, repeatRate);
		public void CancelInvoke() => EngineLoop.CancelInvoke(this, null);
		public void CancelInvoke(string methodName) => EngineLoop.CancelInvoke(this, methodName);
		public bool IsInvoking() => EngineLoop.IsInvoking(this, null);
		public bool IsInvoking(string methodName) => EngineLoop.IsInvoking(this, methodName);
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		/// <summary>
		/// This only runs the constructor; Unity's CreateInstance also calls the new object's Awake
		/// and OnEnable.
		/// </summary>
		public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
	}

	/// <summary>Instantiate: clones a GameObject tree with its components; references that point inside the
	/// cloned tree are pointed at the clones. Project components get their serialized fields copied (public or
	/// [SerializeField], not [NonSerialized]), as Unity does; the other fields keep their initial values.</summary>
	static class Cloner
	{
		internal static Object Clone(Object original, Transform parent, bool worldStays, (Vector3 pos, Quaternion rot)? place)
		{
			if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo is null)
			{
				var copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, new Dictionary<Object, Object>(), 0);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			var made = new List<GameObject>();
			GameObject root = MakeTree(srcGo, map, made);
			root.name = srcGo.name + "(Clone)";
			foreach (var pair in map.ToArray())
				if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, pair.Value, map, 0);
			var t = root.transform;
			if (parent is object) t.SetParent(parent, worldStays && !place.HasValue);
			if (place.HasValue) { t.position = place.Value.pos; t.rotation = place.Value.rot; }
			if (parent is null)
			{
				root.sceneData = EngineLoop.SceneForNewObjects;
				root.sceneData?.roots.Add(root);
				if (root.activeInHierarchy) EngineLoop.ActiveChanged(root, true);
			}
			return map[original];
		}

		static GameObject MakeTree(GameObject src, Dictionary<Object, Object> map, List<GameObject> made)
		{
			var dst = new GameObject(src.name, null, src.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
			dst.SetActiveRaw(src.activeSelf);
			dst.layer = src.layer; dst.tag = src.tag;
			dst.transform.CopyFrom(src.transform, false);
			map[src] = dst; map[src.transform] = dst.transform;
			made.Add(dst);
			foreach (var c in src.components)
			{
				if (c is Transform || c.isDestroyed) continue;
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.m_GameObject = dst;
				if (c is Behaviour b) ((Behaviour)nc).m_Enabled = b.m_Enabled;
				dst.components.Add(nc);
				map[c] = nc;
			}
			foreach (var child in src.transform.children)
			{
				var dc = MakeTree(child.gameObject, map, made);
				dc.transform.AttachRaw(dst.transform);
			}
			return dst;
		}

		static bool IsEngineType(Type t) => t.Assembly == typeof(Object).Assembly;

		static bool Serialized(FieldInfo f, bool engine)
		{
			if (f.IsStatic || f.IsLiteral || f.IsInitOnly || f.IsNotSerialized) return false;
			if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
			return engine || f.IsPublic || f.IsDefined(typeof(SerializeField), true);
		}

		internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			for (var type = src.GetType(); type != null && type != typeof(Behaviour) && type != typeof(Component) && type != typeof(Object) && type != typeof(object); type = type.BaseType)
			{
				foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (type == typeof(MonoBehaviour) || !Serialized(f, IsEngineType(type))) continue;
					if (TryCopy(f.GetValue(src), f.FieldType, map, depth, out var v)) f.SetValue(dst, v);
				}
			}
		}

		static bool TryCopy(object v, Type declared, Dictionary<Object, Object> map, int depth, out object result)
		{
			result = v;
			if (v is null || v is string || declared.IsPrimitive || declared.IsEnum) return true;
			if (v is Object o) { if (map.TryGetValue(o, out var c)) result = c; return true; }
			var t = v.GetType();
			if (t.IsValueType) return true;
			if (depth > 10) return false;
			if (v is Array arr)
			{
				var et = t.GetElementType();
				var na = Array.CreateInstance(et, arr.Length);
				for (int i = 0; i < arr.Length; i++) if (TryCopy(arr.GetValue(i), et, map, depth + 1, out var e)) na.SetValue(e, i);
				result = na; return true;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var et = t.GetGenericArguments()[0];
				var nl = (IList)Activator.CreateInstance(t);
				foreach (var item in (IList)v) nl.Add(TryCopy(item, et, map, depth + 1, out var e) ? e : null);
				result = nl; return true;
			}
			if (IsEngineType(t) || t.IsDefined(typeof(SerializableAttribute), false))
			{
				var n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
				CopyFields(v, n, map, depth + 1);
				result = n; return true;
			}
			return false;
		}
	}
}
