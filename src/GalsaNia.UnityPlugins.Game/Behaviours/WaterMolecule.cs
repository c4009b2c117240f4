/*
 * Plain record of one particle's position, velocity, birth time and lifetime.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    class WaterMolecule
    {
        public Vector3 position, velocity;
        public float birthtime, lifetime;
    }
}
