/*
 * Abstract MonoBehaviour contract for demo and full-version gating: scene availability, unlock
 * state, demo and purchase notices, transaction restore and a debug toggle.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	public abstract class AbstractIAPManager : MonoBehaviour
	{
		public abstract bool SceneAvailable(string scene);

		public abstract void ShowSceneNotAvailableInDemoNotification();

		public abstract void ShowBuyFullVersionNotification();

		public abstract bool FullVersionUnlocked();

		public abstract void RestoreCompletedTransactions();

        public abstract void DebugToggleFullVersion();
	}
}
