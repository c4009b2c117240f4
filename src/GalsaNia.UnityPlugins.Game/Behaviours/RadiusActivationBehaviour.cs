/*
 * Each frame turns every paired GameObject on or off by whether its activator lies within radius
 * of this object, a distance equal to radius counting as inside. In the editor the radius is drawn
 * as a cyan wire sphere.
 */
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    public class RadiusActivationBehaviour : MonoBehaviour
    {
        public float radius;
        public ActivationPair[] activationPairs;

        public void Update()
        {
            foreach (ActivationPair pair in activationPairs)
            {
                pair.activee.SetActive (
                    (pair.activator.transform.position - transform.position).magnitude <= radius
                );
            }
        }

        public void OnDrawGizmos()
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireSphere(transform.position, radius);
        }

        [Serializable]
        public class ActivationPair
        {
            public Transform activator;
            public GameObject activee;
        }
    }
}
