/*
 * Draws a jittering line from this object to a target by rewriting a LineRenderer's vertices every
 * frame, in edit mode as well as play mode. The points are spaced evenly along the straight
 * segment and pushed sideways by Perlin noise, scaled by radius and by a taper that is zero at
 * both ends.
 */
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Util
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(LineRenderer))]
    public class CreateLineRendererVertices : MonoBehaviour
    {
        public int numberOfVertices;
        private int actualNumberOfVertices = 0;
        public float radius;

        public Transform target;
        public Vector3 offset;

        // Use this for initialization
        void Start()
        {
            // Gives each instance a random noise offset, so that several lines do not jitter in
            // step.
            offset = new Vector3(UnityEngine.Random.Range(0.0f, 100.0f), UnityEngine.Random.Range(0.0f, 100.0f), UnityEngine.Random.Range(0.0f, 100.0f));
        }

        // Update is called once per frame
        void Update()
        {
            LineRenderer lineRenderer = GetComponent<LineRenderer>();

            // The vertex count is only resized when the public field has changed since the last
            // frame.
            if (numberOfVertices != actualNumberOfVertices)
            {
                lineRenderer.SetVertexCount(numberOfVertices);
                actualNumberOfVertices = numberOfVertices;
            }

            Vector3 pos = gameObject.transform.position;
            Vector3 up = gameObject.transform.up;
            Vector3 forward = gameObject.transform.forward;
            Vector3 right = gameObject.transform.right;

            for (int i = 0; i < numberOfVertices; i++)
            {
                // Fraction along the line: with 5 vertices, i gives 0, 0.25, 0.5, 0.75 and 1.
                float linearProg = (float)i / (float)(numberOfVertices - 1);
                // Equals (1 - cos(2πt)) / 2, which is 0 at both ends, 1 at the midpoint and 0.5 at
                // t = 0.25, so the endpoints stay fixed.
                float normalProg = (1.0f - (Mathf.Cos(linearProg * Mathf.PI * 2.0f) * 0.5f + 0.5f));
                Vector3 linePos = Vector3.Lerp(pos, target.position, linearProg);
                // The first noise term changes in whole-second steps through Floor(Time.time) and
                // with the rotation. The second term moves 16 times faster but has a fifth of the
                // weight.
                float dist = Mathf.PerlinNoise(transform.rotation.eulerAngles.magnitude + offset.x + Mathf.Floor(Time.time), transform.rotation.eulerAngles.magnitude + offset.y + linearProg * 2.0f) + Mathf.PerlinNoise(offset.x + Time.time * 16.0f, offset.y + linearProg * 12.0f) * 0.2f;
                // Centres the noise on zero: noise 0.75 with radius 2 at the midpoint gives (1.5 -
                // 1) * 2 * 1 = 1.
                dist = (dist * 2.0f - 1.0f) * radius * normalProg;

                linePos += dist * right + dist * forward;

                lineRenderer.SetPosition(i, linePos);
            }
        }
    }
}
