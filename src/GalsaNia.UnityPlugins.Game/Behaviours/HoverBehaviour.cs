/*
 * Spins an object about the world y axis and bobs it around its starting local height. Both
 * motions are driven by Time.time, and bounceOffset shifts their phase between objects.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    public class HoverBehaviour : MonoBehaviour
    {
        public float      bounceSpeed         = 0.1f;
        public float      bounceHeight        = 0.5f;
        public float      bounceOffset        = 0;
        public float      YRotationSpeed      = 30;

        private float     startYPosition;

        // Use this for initialization
        public void Start()
        {
            // Captured once, so Update later overwrites any local y change made by other code.
            startYPosition = transform.localPosition.y;
        }

        // Update is called once per frame
        public void Update()
        {
            // Rotate around y-axis
            transform.eulerAngles = new Vector3(0, YRotationSpeed * Time.time + bounceOffset * 90, 0);

            // Bounce up and down
            var pos = transform.localPosition;
            // bounceSpeed is in cycles per second, e.g. 0.1 gives one bob every 10 seconds,
            // ±bounceHeight around the start.
            pos.y = startYPosition + Mathf.Sin(bounceSpeed * Time.time * Mathf.PI * 2 + bounceOffset)* bounceHeight;
            transform.localPosition = pos;
        }
    }
}
