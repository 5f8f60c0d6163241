// Stand-in for UnityEngine.Events (Unity's UnityAction delegates and UnityEvent classes): listeners
// added in code, called in the order added.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>An event without arguments; Invoke calls the listeners present when it starts.</summary>
	public class UnityEvent
	{
		private readonly List<UnityAction> _Listeners = new List<UnityAction>();

		public void AddListener(UnityAction aCall) { if (aCall != null) _Listeners.Add(aCall); }
		public void RemoveListener(UnityAction aCall) { _Listeners.RemoveAll(l => l.Equals(aCall)); }
		public void RemoveAllListeners() { _Listeners.Clear(); }

		public void Invoke()
		{
			foreach (UnityAction listener in _Listeners.ToArray())
				listener();
		}
	}

	/// <summary>An event with one argument; Unity's is abstract, used through subclasses such as Toggle.ToggleEvent.</summary>
	public abstract class UnityEvent<T0>
	{
		private readonly List<UnityAction<T0>> _Listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> aCall) { if (aCall != null) _Listeners.Add(aCall); }
		public void RemoveListener(UnityAction<T0> aCall) { _Listeners.RemoveAll(l => l.Equals(aCall)); }
		public void RemoveAllListeners() { _Listeners.Clear(); }

		public void Invoke(T0 aArg0)
		{
			foreach (UnityAction<T0> listener in _Listeners.ToArray())
				listener(aArg0);
		}
	}
}
