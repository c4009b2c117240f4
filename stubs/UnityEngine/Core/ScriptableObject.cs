// Stand-in for UnityEngine.ScriptableObject: Awake and OnEnable at creation, OnDisable and OnDestroy when destroyed.
using System;
using UnityEngine.Hosting;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(string className)
		{
			Type type = AssetFiles.FindType(className, typeof(ScriptableObject));
			if (type != null) return CreateInstance(type);
			Debug.LogError("Instance of " + className + " couldn't be created because there is no script with that name.");
			return null;
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Cloner.Create(type);
			PlayerLoop.Wake(so);
			return so;
		}
	}
}
