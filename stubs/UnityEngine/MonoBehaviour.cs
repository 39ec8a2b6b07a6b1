// Stand-in for the Unity engine: only what the client code calls. Components and coroutines, run
// without a frame loop.

using System.Collections;

namespace UnityEngine
{
	/// <summary>
	/// Base class of the client's components. In the stand-in they are created with new.
	/// </summary>
	public class MonoBehaviour : Object
	{
		/// <summary>
		/// Runs the routine to its end on the calling thread. A yielded <see cref="WWW"/> is waited
		/// for until its request has finished; any other yielded value is stepped over.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			while (routine.MoveNext())
			{
				WWW request = routine.Current as WWW;
				if (request != null)
				{
					request.WaitUntilDone();
				}
			}
			return new Coroutine();
		}
	}

	/// <summary>
	/// Handle returned by <see cref="MonoBehaviour.StartCoroutine"/>. Carries nothing.
	/// </summary>
	public class Coroutine
	{
	}
}
