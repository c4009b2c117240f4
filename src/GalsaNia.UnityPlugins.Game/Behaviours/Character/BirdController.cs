/*
 * Avatar variant using a simpler wrapper whose idle state cannot be aborted, a path stop distance
 * of 0.2 and no slowdown when off the path.
 */
using UnityEngine;

using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.SceneObjects.Pathing;
using GalsaNia.Game.Core.Game;
using GalsaNia.Game.Core.Util;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
    class BirdController : AvatarController
    {
        public override void Start()
        {
            base.Start();

            // Set after base.Start, which creates the path driver; Update overrides it only while
            // the public StopDistance is above zero.
            _pathSteering.StopDistance = 0.2f;
            _pathSteering.ReduceSpeedWhenOffPath = false;
        }

        public override IMecaWrapper CreateMecaWrapper()
        {
            var wrapper = new SimpleMecaWrapper();
            wrapper.IdleIsAbortable = false;
            return wrapper;
        }
    }
}
