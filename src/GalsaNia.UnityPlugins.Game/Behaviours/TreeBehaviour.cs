/*
 * Moves a wind point through space from a fixed origin and restarts it at random intervals. Each
 * frame it sets every listed branch's globalForce from its distance to that point plus constant
 * gravity. It can draw the wind point in the editor.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	public class TreeBehaviour : MonoBehaviour
	{
		public float breezeSpeed = 1.0f;
		
		public float gravity = 20f;

		/// <summary>
		/// Seconds between breeze restarts; each interval is picked between these two.
		/// </summary>
		public float minBreezeDelay = 5.0f;
		public float maxBreezeDelay = 15.0f;
		/// <summary>
		/// Starts at 0, so the first Update after time 0 restarts the breeze at once.
		/// </summary>
		float nextBreeze = 0.0f;
		float lastBreeze = 0.0f;

		public Vector3 windPosition;
		public Vector3 windDirection;

		System.Random random = new System.Random();


		public Vector3 breezeMovement;
		public Vector3 breezeOrigin;

		public bool drawWind;

		public List<BranchBehaviour> branches;

		public void Update()
		{
			if (Time.time > nextBreeze)
			{
				windPosition = breezeOrigin;
				// Example: min 5, max 15 and NextDouble 0.5 schedule the next restart 10 seconds
				// from now.
				nextBreeze = Time.time + (minBreezeDelay + (maxBreezeDelay - minBreezeDelay) * (float) random.NextDouble());
			}

			// breezeMovement is in units per second.
			windPosition += breezeMovement * Time.deltaTime;

			foreach (BranchBehaviour branch in branches)
			{
				// Pow(e, -d) is e^-d, so wind strength falls off with distance d from branch root
				// to wind point: d 0 gives the full windDirection, d 1 about 0.37 and d 3 about
				// 0.05, while gravity is added unscaled.
				branch.globalForce = windDirection * Mathf.Pow(Mathf.Exp(1), -(branch.RootPosition - windPosition).magnitude) + Vector3.down * gravity;
			}
		}

		// draws the current wind position in the editor
		public void OnDrawGizmos ()
		{
			if (drawWind)
			{
				Gizmos.color = Color.blue;
				Gizmos.DrawWireSphere(this.windPosition, 0.1f);
			}
		}

	}
}
