using UnityEngine;

/*
 * 
 * This component is meant to be used for the Magic Missle effect.
 * It faces the object along its travel direction and stretches it.
 * 
 * */

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    public class MagicMissile : MonoBehaviour
    {

        public   float       maxDistortion = 3;
        private Vector3      oldPosition;
        private Vector3      initialScale;

        public void Start()
        {
            oldPosition =   transform.position;
            // The original scale is captured once, so stretching is always computed from it and
            // never compounds.
            initialScale =  transform.localScale;
        }

        /// <summary>
        /// Z stretch is lerped toward maxDistortion by distance moved × fixedDeltaTime, clamped to
        /// 1. Example: 10 units in a frame with a 0.02 step gives t = 0.2.
        /// </summary>
        public void Update()
        {

            // face transform into the direction of the distance vector between the last positions
            // points into the direction of travelled distance
            Vector3 distance = transform.position - oldPosition;
            // With no movement there is no direction, so the last rotation is kept.
            if (distance.magnitude > 0)
            {
                // get our normalized forward vector and rotate into that direction
                Vector3 fwd = Vector3.Normalize(distance);
                transform.rotation = Quaternion.LookRotation(fwd);
            }
            // scale unisformly on xand y . the Z axis should be deformed depending on track length
            transform.localScale = new Vector3( initialScale.x ,
                                                initialScale.y ,
                                Mathf.Lerp( initialScale.z , maxDistortion , (distance.magnitude * Time.fixedDeltaTime) ) ) ;

            // update old position for next update loop
            oldPosition = transform.position;
        }
    }
}
