// Stand-in for the Unity engine's JsonUtility (UnityEngine core), written from the game's calls and
// handed on to Newtonsoft.Json with Unity's rules: public fields and [SerializeField] private fields
// of [Serializable] types, no properties, [NonSerialized] skipped, no dictionaries, engine objects
// skipped, enums as numbers, ISerializationCallbackReceiver called, null array elements of a class
// type read back as default objects, FromJsonOverwrite.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	/// <summary>
	/// Serializes and parses through Newtonsoft.Json, with one contract resolver choosing fields by
	/// Unity's rules in both directions. Writing keeps nulls, but EmptyForNull writes null strings,
	/// arrays and lists as empty ones. Reading ignores nulls in the text. Fill then walks the
	/// result up to eight levels down and swaps null elements of class-typed arrays and lists for
	/// new objects.
	/// </summary>
	public static class JsonUtility
	{
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings
		{
			ContractResolver = new UnityContractResolver(),
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
			NullValueHandling = NullValueHandling.Include,
			TypeNameHandling = TypeNameHandling.None,
			MaxDepth = 64,
		};
		static readonly JsonSerializerSettings readSettings = new JsonSerializerSettings
		{
			ContractResolver = settings.ContractResolver,
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
			NullValueHandling = NullValueHandling.Ignore,
			MaxDepth = 64,
		};

		public static string ToJson(object obj) => ToJson(obj, false);
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			// Indented output here uses Newtonsoft's two-space indent; Unity's prettyPrint indents
			// by four spaces.
			return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
		}

		public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) throw new ArgumentException("JSON parse error: The document is empty.");
			object obj;
			try { obj = JsonConvert.DeserializeObject(json, type, readSettings); }
			catch (JsonException ex) { throw new ArgumentException("JSON parse error: " + ex.Message, ex); }
			Fill(obj, 0);
			return obj;
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (string.IsNullOrEmpty(json)) return;
			try { JsonConvert.PopulateObject(json, objectToOverwrite, readSettings); }
			catch (JsonException ex) { throw new ArgumentException("JSON parse error: " + ex.Message, ex); }
			Fill(objectToOverwrite, 0);
		}

		/// <summary>Null elements of arrays and lists of a class type become default objects, as Unity reads them.</summary>
		static void Fill(object obj, int depth)
		{
			if (obj == null || depth > 7) return;
			// A null field of a [Serializable] class type is written as null here, and Fill leaves
			// it null on reading; Unity writes it, and reads it back, as an object with default
			// values.
			foreach (var f in UnityContractResolver.Fields(obj.GetType()))
			{
				var v = f.GetValue(obj);
				if (v is IList list && !(v is string))
				{
					var et = list is Array a ? a.GetType().GetElementType() : f.FieldType.GetGenericArguments().FirstOrDefault();
					for (int i = 0; i < list.Count; i++)
					{
						if (list[i] == null && et != null && UnityContractResolver.IsPlainClass(et)) list[i] = New(et);
						if (et != null && UnityContractResolver.IsPlainClass(et)) Fill(list[i], depth + 1);
					}
				}
				else if (v != null && UnityContractResolver.IsPlainClass(f.FieldType)) Fill(v, depth + 1);
			}
		}

		static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
			? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);

		sealed class UnityContractResolver : DefaultContractResolver
		{
			internal static bool IsPlainClass(Type t) => t.IsClass && t != typeof(string) && !t.IsArray && !typeof(Object).IsAssignableFrom(t) && !IsList(t)
				&& t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract;
			static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

			internal static bool IsSerializable(Type t, bool inCollection = false)
			{
				if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
				if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
				if (t.IsArray) return !inCollection && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), true);
				if (IsList(t)) return !inCollection && IsSerializable(t.GetGenericArguments()[0], true);
				if (t.IsAbstract || t.IsInterface || t == typeof(object)) return false;
				return t.IsDefined(typeof(SerializableAttribute), false) && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>));
			}

			internal static IEnumerable<FieldInfo> Fields(Type type)
			{
				var chain = new List<Type>();
				for (var t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
				foreach (var t in chain)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (f.IsInitOnly || f.IsNotSerialized || f.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false)) continue;
						if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
						if (IsSerializable(f.FieldType)) yield return f;
					}
			}

			protected override JsonContract CreateContract(Type objectType)
			{
				if (objectType.IsPrimitive || objectType.IsEnum || objectType == typeof(string) || objectType.IsArray || IsList(objectType)
					|| objectType == typeof(decimal) || (objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(Nullable<>)))
					return base.CreateContract(objectType);
				return CreateObjectContract(objectType);
			}

			protected override JsonObjectContract CreateObjectContract(Type objectType)
			{
				var c = base.CreateObjectContract(objectType);
				// Unity makes a class with no parameterless constructor without running any constructor.
				if (c.DefaultCreator == null && !objectType.IsAbstract) c.DefaultCreator = () => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
				if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
				{
					c.OnSerializingCallbacks.Add((o, ctx) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
					c.OnDeserializedCallbacks.Add((o, ctx) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
				}
				return c;
			}

			protected override List<MemberInfo> GetSerializableMembers(Type objectType) => Fields(objectType).Cast<MemberInfo>().ToList();

			protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
			{
				var props = new List<JsonProperty>();
				foreach (var f in Fields(type))
				{
					if (props.Any(p => p.PropertyName == f.Name)) continue;
					var p = CreateProperty(f, memberSerialization);
					p.Readable = p.Writable = true;
					p.Ignored = false;
					if (f.FieldType.IsArray || IsList(f.FieldType) || f.FieldType == typeof(string))
						p.ValueProvider = new EmptyForNull(p.ValueProvider, f.FieldType);
					props.Add(p);
				}
				return props;
			}
		}

		/// <summary>Writes a null string as "" and a null array or list as [], as Unity does.</summary>
		sealed class EmptyForNull : IValueProvider
		{
			readonly IValueProvider inner; readonly Type type;
			public EmptyForNull(IValueProvider inner, Type type) { this.inner = inner; this.type = type; }
			public void SetValue(object target, object value) => inner.SetValue(target, value);
			public object GetValue(object target)
			{
				var v = inner.GetValue(target);
				if (v != null) return v;
				if (type == typeof(string)) return "";
				if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
				return Activator.CreateInstance(type);
			}
		}
	}
}
