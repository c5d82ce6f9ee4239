// Stand-in for Unity's coroutines: YieldInstruction, WaitForSeconds, WaitForEndOfFrame, Coroutine and their scheduler.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal object current;
		internal int frame;
		internal float resumeAt;
		internal bool stopped, finished;
	}

	// Runs the coroutines of StandIn.Frame, in the order they first yielded.
	static class Scheduler
	{
		internal static readonly List<Coroutine> running = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			var c = new Coroutine { owner = owner, routine = routine };
			// Queued once it has run to its first yield, so one started inside another's step runs
			// before its starter in later frames.
			Step(c);
			running.Add(c);
			return c;
		}

		// Runs to the next yield. A coroutine waiting for this one goes on at once when it ends.
		static void Step(Coroutine c)
		{
			bool more;
			try { more = c.routine.MoveNext(); }
			catch (Exception e) { StandIn.Print(e.ToString()); more = false; }
			if (c.stopped) return;
			if (more)
			{
				c.current = c.routine.Current;
				c.frame = StandIn.frame;
				c.resumeAt = Time.time + (c.current is WaitForSeconds w ? w.seconds : 0f);
				return;
			}
			c.stopped = c.finished = true;
			foreach (var waiting in running.ToArray())
				if (!waiting.stopped && ReferenceEquals(waiting.current, c)) Step(waiting);
		}

		// Null and WaitForEndOfFrame go on in the next frame, WaitForSeconds once its time has passed, a
		// Coroutine once it has finished, a WWW once it is done.
		internal static void Resume()
		{
			foreach (var c in running.ToArray())
				if (!c.stopped && StandIn.frame > c.frame && Time.time >= c.resumeAt - 1e-4f
					&& !(c.current is Coroutine other && !other.finished) && !(c.current is WWW www && !www.isDone))
					Step(c);
			running.RemoveAll(c => c.stopped);
		}

		internal static void Stop(Predicate<Coroutine> match)
		{
			foreach (var c in running)
				if (match(c)) c.stopped = true;
		}

		// Those of destroyed MonoBehaviours and of inactive objects.
		internal static void StopInactive() => Stop(c => c.owner.destroyed || !c.owner.gameObject.activeInHierarchy);
	}
}
