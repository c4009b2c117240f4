// Stand-in for UnityEngine.MonoBehaviour: coroutines on the stand-in's player loop.
using System.Collections;
using System.Reflection;
using UnityEngine.Hosting;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return PlayerLoop.StartCoroutine(this, routine, null); }

		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo m = PlayerLoop.FindMessage(GetType(), methodName, 0);
			if (m == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return PlayerLoop.StartCoroutine(this, m.Invoke(this, null) as IEnumerator, methodName);
		}

		public void StopCoroutine(IEnumerator routine) { PlayerLoop.StopCoroutines(this, routine, null); }

		public void StopCoroutine(string methodName) { PlayerLoop.StopCoroutines(this, null, methodName); }

		public void StopAllCoroutines() { PlayerLoop.StopCoroutines(this, null, null); }

		public static void print(object message) { Debug.Log(message); }
	}
}
