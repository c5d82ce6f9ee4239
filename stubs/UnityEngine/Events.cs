// Stand-in for Unity's UnityEngine.Events: UnityEvent with runtime listeners, as Button.onClick uses it.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public abstract class UnityEventBase
	{
	}

	public class UnityEvent : UnityEventBase
	{
		private readonly List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) { listeners.Add(call); }

		// Listeners added during the call take effect from the next Invoke.
		public void Invoke()
		{
			foreach (var call in listeners.ToArray()) call();
		}
	}
}
