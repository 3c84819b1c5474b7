// Stand-in for the Unity engine: UnityAction and UnityEvent (UnityEngine.Events).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		protected readonly List<Delegate> mCalls = new List<Delegate>();
		// Listeners run in the order added; a copy is walked so listeners may change the list.
		protected Delegate[] Calls => mCalls.ToArray();
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { mCalls.Add(call); }
		public void RemoveListener(UnityAction call) { mCalls.RemoveAll(d => d.Equals(call)); }
		public void Invoke() { foreach (UnityAction c in Calls) c(); }
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { mCalls.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { mCalls.RemoveAll(d => d.Equals(call)); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in Calls) c(arg0); }
	}
}
