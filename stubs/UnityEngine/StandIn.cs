// Stand-in only (not in Unity): the entry points that run the engine stand-in in Unity's place.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class StandIn
	{
		// The scene's root objects, in order.
		public static readonly List<GameObject> Roots = new List<GameObject>();
		// Every line printed since the last Reset.
		public static readonly List<string> Printed = new List<string>();
		// Where printed lines go too.
		public static Action<string> Output = Console.WriteLine;

		internal static int frame;
		static List<(SphereCollider, SphereCollider)> touching = new List<(SphereCollider, SphereCollider)>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		public static void Print(string line)
		{
			Printed.Add(line);
			Output?.Invoke(line);
		}

		// A fresh program: no objects, coroutines, time, touches or printed lines; PlayerPrefs read again.
		public static void Reset()
		{
			foreach (var go in Roots.ToArray()) Object.Destroy(go);
			Scheduler.running.Clear();
			touching.Clear();
			frame = 0;
			Time.time = 0f;
			Time.deltaTime = 0f;
			PlayerPrefs.StandInReset();
			Input.StandInReset();
			Printed.Clear();
		}

		// One frame: time, triggers, Awake, Start, Update, then the coroutines. The scene is walked once,
		// before anything is called.
		public static void Frame()
		{
			frame++;
			Time.deltaTime = 1f / 60f;
			Time.time = (float)(frame / 60.0);
			var behaviours = new List<MonoBehaviour>();
			var colliders = new List<SphereCollider>();
			foreach (var go in Roots) Collect(go, behaviours, colliders);
			Triggers(colliders);
			foreach (var b in behaviours)
				if (!b.awoken && Live(b)) { b.awoken = true; Send(b, "Awake"); }
			foreach (var b in behaviours)
				if (b.awoken && !b.started && b.enabled && Live(b))
				{
					b.started = true;
					if (Send(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
				}
			foreach (var b in behaviours)
				if (b.started && b.enabled && Live(b)) Send(b, "Update");
			Scheduler.Resume();
		}

		static bool Live(MonoBehaviour b) => !b.destroyed && b.gameObject.activeInHierarchy;

		// The MonoBehaviours and enabled SphereColliders of active objects.
		static void Collect(GameObject go, List<MonoBehaviour> behaviours, List<SphereCollider> colliders)
		{
			if (!go.activeSelf) return;
			foreach (var c in go.components)
				if (c is MonoBehaviour b) behaviours.Add(b);
				else if (c is SphereCollider s && s.enabled) colliders.Add(s);
			foreach (var child in go.transform.children) Collect(child.gameObject, behaviours, colliders);
		}

		// Enabled sphere colliders of active objects overlap when their centres are nearer than their
		// radii together (two on one object or one Rigidbody never do). A pair that starts overlapping
		// sends OnTriggerEnter, one that stops OnTriggerExit.
		static void Triggers(List<SphereCollider> colliders)
		{
			var centres = colliders.ConvertAll(c => c.worldCenter);
			var radii = colliders.ConvertAll(c => c.worldRadius);
			var bodies = colliders.ConvertAll(c => c.GetComponentInParent<Rigidbody>());
			var now = new List<(SphereCollider, SphereCollider)>();
			for (int i = 0; i < colliders.Count; i++)
				for (int j = i + 1; j < colliders.Count; j++)
					if (colliders[i].gameObject != colliders[j].gameObject && (bodies[i] == null || bodies[i] != bodies[j])
						&& Vector3.Distance(centres[i], centres[j]) < radii[i] + radii[j])
						now.Add((colliders[i], colliders[j]));
			var before = touching;
			touching = now;
			foreach (var pair in before)
				if (!now.Contains(pair) && !now.Contains((pair.Item2, pair.Item1))) Trigger(pair, "OnTriggerExit");
			foreach (var pair in now)
				if (!before.Contains(pair) && !before.Contains((pair.Item2, pair.Item1))) Trigger(pair, "OnTriggerEnter");
		}

		static void Trigger((SphereCollider, SphereCollider) pair, string message)
		{
			Deliver(pair.Item1, message, pair.Item2);
			Deliver(pair.Item2, message, pair.Item1);
		}

		// To the MonoBehaviours of the collider's object and, if it is another, of its Rigidbody's object.
		static void Deliver(Collider collider, string message, Collider other)
		{
			var body = collider.GetComponentInParent<Rigidbody>();
			foreach (var go in new[] { collider.gameObject, body != null && body.gameObject != collider.gameObject ? body.gameObject : null })
				if (go != null && go.activeInHierarchy)
					foreach (var c in go.components.ToArray())
						if (c is MonoBehaviour b) Send(b, message, other);
		}

		// Calls the method of that name whatever its access; an exception is printed, as Unity logs it.
		static object Send(MonoBehaviour b, string name, params object[] args)
		{
			var key = (b.GetType(), name);
			if (!methods.TryGetValue(key, out var method))
			{
				var types = args.Length == 0 ? Type.EmptyTypes : new[] { typeof(Collider) };
				for (var t = b.GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
					method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, types, null);
				methods[key] = method;
			}
			try { return method?.Invoke(b, args); }
			catch (TargetInvocationException e) { Print(e.InnerException.ToString()); return null; }
		}
	}
}
