// Stand-in for Unity's Component, Behaviour and MonoBehaviour (coroutines) and the SerializeField and Header attributes.
using System;
using System.Collections;

namespace UnityEngine
{
	public class Component : Object
	{
		[NonSerialized] internal GameObject m_GO;

		public GameObject gameObject => m_GO;
		public Transform transform => m_GO.transform;
		public string tag { get { return m_GO.tag; } set { m_GO.tag = value; } }
		public override string name { get { return m_GO.name; } set { m_GO.name = value; } }

		public T GetComponent<T>() => m_GO.GetComponent<T>();
		public T GetComponentInParent<T>() => m_GO.GetComponentInParent<T>();
	}

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
	}

	// Awake, Start, Update and OnTriggerEnter/Exit are called by StandIn.Frame.
	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken, started;

		// Runs the routine at once up to its first yield; null (with an error line) on an inactive object.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				StandIn.Print("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			return Scheduler.Start(this, routine);
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header) { }
	}
}
