// Stand-in for Unity's GameObject: its components (the first is its Transform), tag and active state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> components = new List<Component>();
		[NonSerialized] internal bool m_Active = true;

		public string tag { get; set; } = "Untagged";

		// A new object is a root of the scene (last in StandIn.Roots).
		public GameObject(string name, params Type[] components) : this(name, new Transform())
		{
			StandIn.Roots.Add(this);
			foreach (var type in components) AddComponent(type);
		}

		// Not placed anywhere yet (Instantiate places it).
		internal GameObject(string name, Transform transform)
		{
			this.name = name;
			transform.m_GO = this;
			components.Add(transform);
		}

		public Transform transform => (Transform)components[0];
		public GameObject gameObject => this;
		public bool activeSelf => m_Active;
		public bool activeInHierarchy => m_Active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

		// Deactivating stops the coroutines of the MonoBehaviours below, as in Unity.
		public void SetActive(bool value)
		{
			m_Active = value;
			if (!value) Scheduler.StopInactive();
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		// Adding a RectTransform replaces the Transform, as in Unity.
		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.m_GO = this;
			if (c is Transform t)
			{
				t.TakeOver(transform);
				components[0] = t;
			}
			else components.Add(c);
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (var c in components)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

		// Itself, then its children depth first; only active objects.
		public T GetComponentInChildren<T>() => activeInHierarchy ? (T)(object)FindDown(typeof(T)) : default;

		Component FindDown(Type type)
		{
			if (!m_Active) return null;
			var found = GetComponent(type);
			for (int i = 0; found == null && i < transform.childCount; i++) found = transform.GetChild(i).gameObject.FindDown(type);
			return found;
		}

		// Itself, then its parents.
		public T GetComponentInParent<T>()
		{
			for (var t = transform; t != null; t = t.parent)
			{
				var c = t.gameObject.GetComponent(typeof(T));
				if (c != null) return (T)(object)c;
			}
			return default;
		}
	}
}
