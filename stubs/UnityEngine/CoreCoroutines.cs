// Stand-in for Unity's coroutine scheduler and Invoke timers, driven by Engine.Step.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public void Reset()
		{
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public class AsyncOperation : YieldInstruction
	{
		bool m_Done;

		public AsyncOperation()
		{
		}

		internal AsyncOperation(bool done)
		{
			m_Done = done;
		}

		public virtual bool isDone
		{
			get { return m_Done; }
		}

		public virtual float progress
		{
			// Progress here jumps straight from 0 to 1 on completion, while Unity reports values
			// between 0 and 1 while the operation is still running.
			get { return m_Done ? 1f : 0f; }
		}

		internal void Complete()
		{
			m_Done = true;
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_Name;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal bool m_Done;
		internal object m_Wait;
		internal float m_WaitUntil;
		internal int m_YieldFrame;

		internal Coroutine()
		{
		}
	}

	internal static class Coroutines
	{
		static readonly List<Coroutine> s_List = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string name)
		{
			if (routine == null)
				return null;
			if (!owner || (object)owner.m_GameObject == null || owner.m_GameObject.m_Asset || !owner.m_GameObject.activeInHierarchy)
			{
				Debug.LogWarning("Coroutine couldn't be started because the the game object '" + (owner ? owner.name : "") + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine();
			c.m_Owner = owner;
			c.m_Routine = routine;
			c.m_Name = name;
			c.m_Stack.Push(routine);
			s_List.Add(c);
			Advance(c);
			return c;
		}

		static void Advance(Coroutine c)
		{
			while (!c.m_Done)
			{
				IEnumerator top = c.m_Stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Stop(c);
					return;
				}
				if (c.m_Done)
					return;
				if (!moved)
				{
					c.m_Stack.Pop();
					if (c.m_Stack.Count == 0)
					{
						Stop(c);
						foreach (Coroutine waiter in s_List.ToArray())
						{
							if (waiter.m_Wait == c && !waiter.m_Done)
								Advance(waiter);
						}
						return;
					}
					continue;
				}
				object current = top.Current;
				IEnumerator nested = current as IEnumerator;
				if (nested != null && !(current is CustomYieldInstruction))
				{
					c.m_Stack.Push(nested);
					continue;
				}
				c.m_Wait = current;
				c.m_YieldFrame = Time.frameCount;
				WaitForSeconds ws = current as WaitForSeconds;
				if (ws != null)
					c.m_WaitUntil = Time.time + ws.m_Seconds;
				return;
			}
		}

		static bool Ready(Coroutine c)
		{
			object w = c.m_Wait;
			if (w is WaitForEndOfFrame)
				return false;
			Coroutine other = w as Coroutine;
			if (other != null)
				return other.m_Done;
			CustomYieldInstruction custom = w as CustomYieldInstruction;
			if (custom != null)
				return !custom.keepWaiting;
			AsyncOperation op = w as AsyncOperation;
			if (op != null)
				return op.isDone;
			if (c.m_YieldFrame >= Time.frameCount)
				return false;
			if (w is WaitForSeconds)
				return Time.time >= c.m_WaitUntil;
			return true;
		}

		// One pass over the running coroutines: the normal pass after Update, or the end-of-frame pass.
		internal static void Run(bool endOfFrame)
		{
			foreach (Coroutine c in s_List.ToArray())
			{
				if (c.m_Done)
					continue;
				if (!c.m_Owner || !c.m_Owner.m_GameObject.activeInHierarchy)
				{
					Stop(c);
					continue;
				}
				bool ready = endOfFrame ? c.m_Wait is WaitForEndOfFrame : Ready(c);
				if (ready)
					Advance(c);
			}
		}

		internal static void Stop(Coroutine c)
		{
			c.m_Done = true;
			s_List.Remove(c);
		}

		internal static void StopByName(MonoBehaviour owner, string name)
		{
			foreach (Coroutine c in s_List.ToArray())
			{
				if ((object)c.m_Owner == owner && c.m_Name == name)
					Stop(c);
			}
		}

		internal static void StopByRoutine(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine c in s_List.ToArray())
			{
				if ((object)c.m_Owner == owner && c.m_Routine == routine)
					Stop(c);
			}
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine c in s_List.ToArray())
			{
				if ((object)c.m_Owner == owner)
					Stop(c);
			}
		}

		internal static void Clear()
		{
			foreach (Coroutine c in s_List)
				c.m_Done = true;
			s_List.Clear();
		}
	}

	internal static class Invokes
	{
		sealed class Pending
		{
			internal MonoBehaviour owner;
			internal string name;
			internal float time;
			internal float rate;
		}

		static readonly List<Pending> s_List = new List<Pending>();

		internal static void Add(MonoBehaviour owner, string name, float delay, float rate)
		{
			Pending p = new Pending();
			p.owner = owner;
			p.name = name;
			p.time = Time.time + Math.Max(0f, delay);
			p.rate = rate;
			s_List.Add(p);
		}

		internal static void Run()
		{
			foreach (Pending p in s_List.ToArray())
			{
				if (!s_List.Contains(p))
					continue;
				if (!p.owner)
				{
					s_List.Remove(p);
					continue;
				}
				int guard = 0;
				while (p.time <= Time.time && s_List.Contains(p) && guard++ < 1000)
				{
					if (p.rate < 0f)
						s_List.Remove(p);
					else
						p.time += p.rate > 0f ? p.rate : Time.deltaTime > 0f ? Time.deltaTime : 0.0001f;
					if (!Messages.CallByName(p.owner, p.name))
						Debug.LogError("Trying to Invoke method: " + p.owner.GetType().Name + "." + p.name + " couldn't be called.");
					// With a repeat rate of zero the call is made once per Step, since the next
					// time is pushed one frame ahead; Unity refuses such a small repeat rate with
					// an error instead.
					if (p.rate == 0f)
						break;
				}
			}
		}

		internal static void Cancel(MonoBehaviour owner, string name)
		{
			s_List.RemoveAll(p => (object)p.owner == owner && (name == null || p.name == name));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string name)
		{
			return s_List.Exists(p => (object)p.owner == owner && (name == null || p.name == name));
		}

		internal static void Clear()
		{
			s_List.Clear();
		}
	}
}
