// Stand-in for the Unity engine API (not Unity itself): MonoBehaviour, coroutines and yield instructions.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;
		internal bool onEnabled;

		public void Invoke(string methodName, float time) { FrameLoop.AddInvoke(this, methodName, time); }

		public Coroutine StartCoroutine(IEnumerator routine) { return FrameLoop.StartCoroutine(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartByName(methodName, null, false); }
		public Coroutine StartCoroutine(string methodName, object value) { return StartByName(methodName, value, true); }

		Coroutine StartByName(string methodName, object value, bool hasValue)
		{
			MethodInfo m = FrameLoop.FindMethod(GetType(), methodName, hasValue);
			if (m == null) {
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			object[] args = m.GetParameters().Length == 1 ? new object[] { value } : null;
			IEnumerator e;
			try {
				e = m.Invoke(this, args) as IEnumerator;
			} catch (Exception ex) {
				FrameLoop.LogException(ex);
				return null;
			}
			return e == null ? null : FrameLoop.StartCoroutine(this, e, methodName);
		}

		public void StopCoroutine(string methodName) { FrameLoop.StopCoroutines(this, methodName); }
		public void StopAllCoroutines() { FrameLoop.StopCoroutines(this, null); }
	}

	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal string methodName;
		internal bool done;
		internal object waitFor;
		internal float resumeAt;
		internal int frame;
		internal Coroutine parent;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool done;
		public bool isDone { get { return done; } }
	}

	public class TrackedReference
	{
	}
}
