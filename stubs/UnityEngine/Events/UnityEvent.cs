// Stand-in for Unity's Events module (UnityEngine.Events), written from the game's calls: UnityEvent and its
// one-argument form. Runtime listeners live in a [NonSerialized] list, so the copy that Instantiate makes of an
// event starts with none, as in Unity; persistent (inspector) links of a UnityEvent are serialized, so a clone's
// links point at the cloned objects, as in Unity.
using System;
using System.Collections.Generic;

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
		}

		[SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

		public void AddListener(UnityAction call) { AddCall(call); }

		public void RemoveListener(UnityAction call) { RemoveCall(call); }

		/// <summary>Not a runtime member (the editor's UnityEventTools.AddPersistentListener): links a method of a scene or
		/// prefab object as the inspector does.</summary>
		public void AddPersistentListener(UnityAction call) => AddPersistent(call, false, 0);

		/// <summary>Not a runtime member (the editor's UnityEventTools.AddIntPersistentListener, AddBoolPersistentListener...):
		/// the link with a fixed argument.</summary>
		public void AddPersistentListener<T>(UnityAction<T> call, T argument) => AddPersistent(call, true, argument);

		void AddPersistent(Delegate call, bool hasArgument, object argument)
		{
			if (!(call.Target is Object target)) throw new ArgumentException("an inspector link calls a method of an object");
			m_PersistentCalls.Add(new PersistentCall { target = target, methodName = call.Method.Name, hasArgument = hasArgument, argument = argument });
		}

		/// <summary>The inspector links first (those whose object is gone are skipped), then the runtime listeners.</summary>
		public void Invoke()
		{
			foreach (PersistentCall p in m_PersistentCalls.ToArray())
			{
				if (!p.target) continue;
				var method = p.target.GetType().GetMethod(p.methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
					null, p.hasArgument ? new[] { p.argument.GetType() } : Type.EmptyTypes, null);
				try { method.Invoke(p.target, p.hasArgument ? new object[] { p.argument } : null); }
				catch (System.Reflection.TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
			}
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
