/*
 * Keeps an idle, mobile character near the scene object whose id is stored in the character's
 * "targetedCharacterId" logic property. The scene and party managers arrive through the two
 * SetComponent overloads, and Update does nothing until both are set and the party reports its
 * characters placed. If the target already existed when the scene manager was supplied, the first
 * qualifying update places the character on a navmesh point near the target. Later updates send it
 * walking toward the target whenever it is more than one unit away.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.Character;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    [RequireComponent(typeof (AvatarController))]
    [AddComponentMenu( "GalsaNia/Character/Follow" )]
    public class FollowBehaviour : CharacterBehaviour, IApplicationComponentBehaviour<SceneManager>, IApplicationComponentBehaviour<PartyManager>
    {
        private SceneManager _sceneManager = null;
        private PartyManager _partyManager = null;
        private bool _isSpawnRequired = false;

        public void Update()
        {
            if (Owner == null) return;

            if (Owner.IsIdle && Owner.IsMobile && _sceneManager != null && _partyManager != null
                && _partyManager.CharactersPlaced)
            {
                var id = (string) Owner.Asset.GetLogic().GetProperty("targetedCharacterId");
                var target = _sceneManager.GetObject(id);
                if (target != null)
                {
                    Vector3 targetPos = target.GetFocusPosition();
                    if (_isSpawnRequired)
                    {
                        NavMeshHit hit;
                        // Samples the navmesh, over all areas (-1) and within 500 units, around a
                        // random point up to one unit from the target's focus position.
                        NavMesh.SamplePosition(targetPos + Random.insideUnitSphere, out hit, 500.0f, -1);
                        transform.position = hit.position;
                        _isSpawnRequired = false;
                    }
                    else
                    {
                        // The same one-unit threshold goes to MoveCloseTo, so a character already
                        // within one unit gets no new move order.
                        if (Vector3.Distance(targetPos, transform.position) > 1.0f)
                            Owner.MoveCloseTo(target.GetFocusPosition(), 1.0f);
                    }
                }
            }
        }

        /// <summary>
        /// Reads Owner immediately, so Owner must already be set when the scene manager is
        /// injected.
        /// </summary>
        public void SetComponent(SceneManager component)
        {
            _sceneManager = component;
            // if the target is already present, the character is placed next to it on the next update
            var id = (string) Owner.Asset.GetLogic().GetProperty("targetedCharacterId");
            var target = _sceneManager.GetObject(id);
            _isSpawnRequired = target != null;
        }

        public void SetComponent(PartyManager component)
        {
            _partyManager = component;
        }
    }
}
