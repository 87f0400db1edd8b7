/*
 * Stand-in for UnityEngine.MonoBehaviour, YieldInstruction and Coroutine of the Unity 4 engine:
 * coroutines run at once up to their first yield and are resumed by the frame loop (EngineHost);
 * Invoke runs on the virtual clock. A coroutine ends when its owner object is
 * deactivated or destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour _owner;
		internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		internal object _waitingFor;
		internal int _yieldFrame;
		internal bool _done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			_owner = owner;
			_stack.Push(routine);
		}

		/// <summary>Runs the routine up to its next yield.</summary>
		internal void Step()
		{
			while(!_done)
			{
				IEnumerator top = _stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch(Exception e)
				{
					Debug.LogException(e);
					_done = true;
					return;
				}
				if(_done)
					return;
				if(!moved)
				{
					_stack.Pop();
					if(_stack.Count == 0)
						_done = true;
					continue;
				}
				object yielded = top.Current;
				if(yielded is IEnumerator)
				{
					_stack.Push((IEnumerator)yielded);
					continue;
				}
				_waitingFor = yielded;
				_yieldFrame = World.FrameCount;
				return;
			}
		}

		/// <summary>Whether what the routine waits for has come.</summary>
		internal bool IsReady()
		{
			object waiting = _waitingFor;
			if(waiting is WWW)
				return ((WWW)waiting).isDone;
			if(waiting is AsyncOperation)
				return ((AsyncOperation)waiting).isDone;
			if(waiting is Coroutine)
				return ((Coroutine)waiting)._done;
			return World.FrameCount > _yieldFrame;
		}
	}

	/// <summary>
	/// Unlike the engine's MonoBehaviour, this stub has no StopCoroutine, StopAllCoroutines,
	/// InvokeRepeating, CancelInvoke or IsInvoking. A started coroutine or a queued Invoke cannot
	/// be cancelled through this class.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool _awakeCalled;
		internal bool _started;

		#region Coroutines
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return StartRoutine(routine);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo method = Messages.Find(GetType(), methodName, value != null ? 1 : 0) ?? Messages.Find(GetType(), methodName, 0);
			if(method == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			object[] args = method.GetParameters().Length == 1 ? new[] { value } : null;
			IEnumerator routine = method.Invoke(this, args) as IEnumerator;
			return StartRoutine(routine);
		}

		Coroutine StartRoutine(IEnumerator routine)
		{
			if(routine == null)
				throw new NullReferenceException("routine is null");
			if(!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine coroutine = new Coroutine(this, routine);
			World.Coroutines.Add(coroutine);
			coroutine.Step();
			return coroutine;
		}
		#endregion

		#region Invoke
		public void Invoke(string methodName, float time)
		{
			World.Invocations.Add(new World.Invocation(this, methodName, Time.time + time));
		}
		#endregion

		public static void print(object message)
		{
			Debug.Log(message);
		}
	}
}
