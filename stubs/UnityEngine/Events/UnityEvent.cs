// Stand-in for Unity's Events module (UnityEngine.Events), written from the game's calls: UnityEvent and its
// one-argument form. Runtime listeners live in a [NonSerialized] list, so the copy that Instantiate makes of an
// event starts with none, as in Unity; persistent (inspector) listeners are a target object and a method name,
// serialized, so a clone's button calls the clone of its target, as a prefab's links do.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] private List<Delegate> m_Calls;
		[SerializeField] private List<PersistentCall> m_PersistentCalls;

		/// <summary>An inspector link: a method without arguments on an object.</summary>
		[Serializable]
		class PersistentCall
		{
			public Object target;
			public string methodName;
		}

		/// <summary>Links a method of an engine object as a scene or prefab file does (not a Unity member: the Player's
		/// builders call it where the inspector would link).</summary>
		protected void AddPersistentCall(Delegate call)
		{
			if (m_PersistentCalls == null)
				m_PersistentCalls = new List<PersistentCall>();
			m_PersistentCalls.Add(new PersistentCall { target = (Object)call.Target, methodName = call.Method.Name });
		}

		// As in Unity, persistent calls run first; one whose target is gone is skipped.
		protected void InvokePersistent()
		{
			if (m_PersistentCalls == null) return;
			foreach (var call in m_PersistentCalls.ToArray())
				if (call.target != null)
					((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), call.target, call.methodName))();
		}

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
		public void AddListener(UnityAction call) { AddCall(call); }

		public void RemoveListener(UnityAction call) { RemoveCall(call); }

		/// <summary>An inspector link to a method of an engine object (see AddPersistentCall).</summary>
		public void AddPersistentListener(UnityAction call) { AddPersistentCall(call); }

		public void Invoke()
		{
			InvokePersistent();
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
