// Stand-in for UnityEngine.MonoBehaviour.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return null; }
		public Coroutine StartCoroutine(string methodName) { return null; }
		public Coroutine StartCoroutine(string methodName, object value) { return null; }
		public void StopCoroutine(IEnumerator routine) { }
		public void StopCoroutine(Coroutine routine) { }
		public void StopCoroutine(string methodName) { }
		public void StopAllCoroutines() { }
		public void Invoke(string methodName, float time) { }
		public void CancelInvoke() { }
		public static void print(object message) { Debug.Log(message); }
	}
}
