// Stand-in for Unity's UnityEngine.Events: listener lists called by Invoke.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	// [Serializable] so Instantiate gives a clone its own (empty) listener list, as the engine does.
	[System.Serializable]
	public partial class UnityEvent
	{
		readonly List<UnityAction> m_listeners = new List<UnityAction>();
		public void AddListener(UnityAction call) { m_listeners.Add(call); }
		public void RemoveListener(UnityAction call) { m_listeners.Remove(call); }
		public void RemoveAllListeners() { m_listeners.Clear(); }
		public void Invoke() { foreach (var l in m_listeners.ToArray()) l(); }
	}
}
