// Stands in for the Unity engine: Coroutine, a routine that a MonoBehaviour runs a step a frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine
	{
		internal readonly MonoBehaviour owner;
		private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		private Coroutine waitingOn;
		internal bool done;
		internal int lastStepFrame;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			stack.Push(routine);
		}

		/// <summary>Runs to the next yield that waits; false once the routine has finished.</summary>
		internal bool Step()
		{
			while (!done)
			{
				if (waitingOn != null)
				{
					if (!waitingOn.done) return true;
					waitingOn = null;
				}
				IEnumerator top = stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					done = true;
					break;
				}
				if (!moved)
				{
					stack.Pop();
					if (stack.Count == 0) done = true;
					continue;
				}
				object current = top.Current;
				IEnumerator nested = current as IEnumerator;
				if (nested != null)
				{
					stack.Push(nested);
					continue;
				}
				Coroutine other = current as Coroutine;
				if (other != null)
				{
					if (!other.done) waitingOn = other;
					continue;
				}
				return true;
			}
			return false;
		}
	}
}
