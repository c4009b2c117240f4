/*
 * Tracks owners of blocking scene-change actions. Each owner registered with
 * SetBlockingActionStart stays pending until SetBlockingActionDone, and IsDone is true when no
 * owner is registered or all are done.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.SceneChange
{
    public class SceneChangeActions
    {
    
        private Dictionary<object, bool> blockingActions;
        
        public SceneChangeActions()
        {
            this.blockingActions = new Dictionary<object, bool>();
        }
        
        public bool IsDone()
        {
            if(blockingActions.Count == 0)
                return true;
            // With two owners of which only one is done, the values still contain false, so IsDone
            // returns false.
            return !blockingActions.Values.Contains(false);
        }
        
        public void SetBlockingActionStart(object owner)
        {
			Debug.Log("[SceneChange] registered blocking action: " + owner.ToString());
            // A repeated start is ignored, so an owner that is already done stays done.
            if(!blockingActions.ContainsKey(owner))
                blockingActions.Add(owner, false);
        }
        
        public void SetBlockingActionDone(object owner)
        {
			Debug.Log("[SceneChange] blocking action done: " + owner.ToString());
            // Done for an owner that was never registered is ignored.
            if(blockingActions.ContainsKey(owner))
                blockingActions[owner] = true;
        }
    }
}
