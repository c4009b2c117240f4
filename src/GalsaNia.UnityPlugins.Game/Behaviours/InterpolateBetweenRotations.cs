/*
 * Rotates the object between two Euler rotations according to a property of a pooled asset's
 * logic, read as a percentage. Awake looks up the AssetLogic by assetID once. Each Update divides
 * the property by 100, and when the value changes it starts an eased blend from the current value
 * over duration seconds. It then adds Perlin-noise trembling, scaled between tremblingA and
 * tremblingB.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours {
	public class InterpolateBetweenRotations : MonoBehaviour {
		public Vector3 rotationA;
		public Vector3 rotationB;

		float oldT;
		float currentT;
		float targetT;
		float oldTargetT;
		float startTime;

		public string assetID;
		public string propertyID;
		AssetLogic logic;
		public float duration;

		public float tremblingA;
		public float tremblingB;
		
		// Use this for initialization
		void Awake () {
			var asset = PoolManager.Instance.GetPoolByAssetId(assetID).GetAssetById(assetID);
			logic = (AssetLogic) asset.GetLogic();
		}
	
		// Update is called once per frame
		void Update () {
			
			targetT = (float)logic.GetProperty(propertyID) / 100f;
			if(targetT != oldTargetT)
			{
				oldTargetT = targetT;
				oldT = currentT;
				startTime = Time.fixedTime;
			}
			

			if(startTime + duration > Time.fixedTime)
			{
				currentT = (Time.fixedTime - startTime) / duration;
				// This is a cosine ease: progress 0.5 gives 1 - (cos(π/2) * 0.5 + 0.5) = 0.5,
				// while progress 0.25 gives about 0.15.
				currentT = 1.0f -(Mathf.Cos(currentT * Mathf.PI)*0.5f + 0.5f);
				currentT = Mathf.Lerp(oldT, targetT, currentT);
			}
			float tremblingVal;
			tremblingVal = Mathf.Lerp(tremblingA,tremblingB,currentT);
			// Subtracting 0.5 centres the noise on zero, so trembling pushes the blend factor both
			// ways.
			tremblingVal = (Mathf.PerlinNoise(Time.fixedTime* 4,0)-0.5f) * tremblingVal;
			transform.localRotation = Quaternion.Euler(Vector3.Lerp(rotationA,rotationB,currentT + tremblingVal));

		}
	}
}
