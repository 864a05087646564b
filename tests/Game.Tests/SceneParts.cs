using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Game.Tests
{
	/// <summary>What the test scene builders share: plain objects, and components linked as a scene file links them.</summary>
	static class SceneParts
	{
		static readonly Assembly project = typeof(Garvador.Battle.TorroRen).Assembly;

		/// <summary>A new object with a RectTransform, under <paramref name="parent"/> if one is given, holding the given components.</summary>
		public static GameObject Node(string name, Transform parent = null, params Type[] types) => Node(name, parent, true, types);

		public static GameObject Node(string name, Transform parent, bool active, params Type[] types)
		{
			var go = new GameObject(name, typeof(RectTransform));
			if (parent != null) go.transform.SetParent(parent, false);
			go.SetActive(active);
			foreach (var t in types) go.AddComponent(t);
			return go;
		}

		public static T Add<T>(string name, Transform parent) where T : Component => Node(name, parent).AddComponent<T>();

		/// <summary>Adds the component, sets the given links, then links each empty field of an engine type or part type (array
		/// elements too, four for a missing array) to a child made for it. <paramref name="parts"/> holds the project types that
		/// are parts and, for any type, what the child made for it also holds.</summary>
		public static Component Add(GameObject go, Type type, IReadOnlyDictionary<Type, Type[]> parts, params (string field, object value)[] links)
		{
			var c = go.GetComponent(type) ?? go.AddComponent(type);
			foreach (var (field, value) in links) type.GetField(field).SetValue(c, value);
			foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
				var t = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
				if (!(t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && (parts.ContainsKey(t) || t.Assembly != project))) continue;
				if (!f.FieldType.IsArray)
				{
					if (!(f.GetValue(c) as UnityEngine.Object)) f.SetValue(c, Make(go, f.Name, t, parts));
					continue;
				}
				var array = (Array)f.GetValue(c) ?? Array.CreateInstance(t, 4);
				for (int i = 0; i < array.Length; i++)
					if (!(array.GetValue(i) as UnityEngine.Object)) array.SetValue(Make(go, f.Name + i, t, parts), i);
				f.SetValue(c, array);
			}
			return c;
		}

		static object Make(GameObject parent, string name, Type t, IReadOnlyDictionary<Type, Type[]> parts)
		{
			var child = Node(name, parent.transform, parts.TryGetValue(t, out var with) ? with : Type.EmptyTypes);
			if (t == typeof(GameObject)) return child;
			if (typeof(Transform).IsAssignableFrom(t)) return child.transform;
			return Add(child, t, parts);
		}
	}
}
