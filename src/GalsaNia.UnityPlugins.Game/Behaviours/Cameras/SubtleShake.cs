/*
 * Each frame advances two noise clocks by deltaTime times their speeds and samples Perlin noise,
 * mapped from about 0..1 to about -1..1 and scaled by the amplitudes, into a roll angle and an XY
 * local offset. Position noise uses an id taken from a static counter at Start, so instances read
 * different noise tracks.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras
{
    // Causes a camera to shake subtle, using rotation and position noise with configurable behaviour.
    public class SubtleShake : MonoBehaviour
    {
        private static int currentId = 0;
        private int id = 0;

		private float rotationTimeOffset;
		public float rotationSpeed;
		public float rotationAmplitude;

		private float positionTimeOffset;
		public float positionSpeed;
		public float positionAmplitude;


		void Start()
		{
            id = currentId++;
		}

		void Update () {
            rotationTimeOffset += Time.deltaTime * rotationSpeed;
            positionTimeOffset += Time.deltaTime * positionSpeed;

			float rot = Mathf.PerlinNoise(0f, rotationTimeOffset) * 2 - 1;
			rot *= rotationAmplitude;
			// Yaw is fixed at 180 and pitch at 0, replacing any other local rotation every frame.
			transform.localEulerAngles = new Vector3(0f, 180f, rot);
		
			float newX = Mathf.PerlinNoise(positionTimeOffset, id) * 2 - 1;
			float newY = Mathf.PerlinNoise(id, positionTimeOffset) * 2 - 1;
			transform.localPosition = new Vector3(newX * positionAmplitude, newY * positionAmplitude, 0f);
		}
	}
}
