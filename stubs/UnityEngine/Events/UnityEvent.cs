// Stand-in for Unity's Events module (UnityEngine.Events), written from the game's calls: UnityEvent and its
// one-argument form. No persistent (inspector) listeners exist here; runtime listeners live in a
// [NonSerialized] list, so the copy that Instantiate makes of an event starts with none, as in Unity.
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
		public void AddListener(UnityAction call) { AddCall(call); }

		public void RemoveListener(UnityAction call) { RemoveCall(call); }

		public void Invoke()
		{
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
