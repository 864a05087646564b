// Stand-in for Unity's Events module (UnityEngine.Events), written from the game's calls: UnityEvent and its
// one-argument form. Runtime listeners live in a [NonSerialized] list, so the copy that Instantiate makes of an
// event starts with none, as in Unity. Persistent (inspector) listeners of a UnityEvent are serialized: a target
// object, the name of its public method and at most one fixed argument; Instantiate copies them and points a
// target inside the copied tree at its clone, as Unity does with a prefab's links.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] private List<Delegate> m_Calls;

		protected void AddCall(Delegate call)
		{
			if (m_Calls == null)
				m_Calls = new List<Delegate>();
			m_Calls.Add(call);
		}

		protected void RemoveCall(Delegate call)
		{
			if (m_Calls != null)
				m_Calls.Remove(call);
		}

		public void RemoveAllListeners()
		{
			if (m_Calls != null)
				m_Calls.Clear();
		}

		// Listeners added or removed while the event runs take effect from the next Invoke.
		protected Delegate[] PrepareInvoke()
		{
			return m_Calls == null ? Array.Empty<Delegate>() : m_Calls.ToArray();
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		[Serializable]
		class PersistentCall
		{
			public Object target;
			public string methodName;
			public bool hasArgument;
			public object argument;

			public void Invoke()
			{
				if (!Object.Alive(target))
					return;
				MethodInfo method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).First(m => m.Name == methodName
					&& m.GetParameters().Length == (hasArgument ? 1 : 0) && (!hasArgument || m.GetParameters()[0].ParameterType.IsInstanceOfType(argument)));
				try { method.Invoke(target, hasArgument ? new[] { argument } : null); }
				catch (TargetInvocationException ex) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
			}
		}

		[SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

		public void AddListener(UnityAction call) { AddCall(call); }

		public void RemoveListener(UnityAction call) { RemoveCall(call); }

		/// <summary>Links a public method of an object, as the inspector does (not a runtime Unity member: the
		/// Player's scene and prefab builders use it where a scene file holds the link).</summary>
		public void AddPersistentListener(UnityAction call) => AddPersistent(call, false, null);

		/// <summary>Links a public one-parameter method of an object with a fixed argument, as the inspector does.</summary>
		public void AddPersistentListener<T>(UnityAction<T> call, T argument) => AddPersistent(call, true, argument);

		void AddPersistent(Delegate call, bool hasArgument, object argument)
		{
			if (!(call.Target is Object target) || !call.Method.IsPublic)
				throw new ArgumentException("A persistent listener is a public method of an object");
			m_PersistentCalls.Add(new PersistentCall { target = target, methodName = call.Method.Name, hasArgument = hasArgument, argument = argument });
		}

		/// <summary>The persistent listeners run first, then the runtime ones, as in Unity.</summary>
		public void Invoke()
		{
			foreach (PersistentCall call in m_PersistentCalls.ToArray())
				call.Invoke();
			foreach (Delegate call in PrepareInvoke())
				((UnityAction)call)();
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { AddCall(call); }

		public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }

		public void Invoke(T0 arg0)
		{
			foreach (Delegate call in PrepareInvoke())
				((UnityAction<T0>)call)(arg0);
		}
	}
}
