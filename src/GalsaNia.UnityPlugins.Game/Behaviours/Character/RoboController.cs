/*
 * Drives a wheeled avatar. Start tunes the inherited path steering. Each frame, Update records
 * each wheel bone's position after the base update. LateUpdate turns the forward part of the
 * bone's later shift into a rolling rotation.
 */
using UnityEngine;
using System.Collections.Generic;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character 
{
	[System.Serializable]
	public class WheelEntry
	{
		public Transform Bone;
		public float Diameter;
		public float Angle;
		public Vector3 Pos;
	}

	public class RoboController: AvatarController
	{
		public List<WheelEntry> WheelSet = new List<WheelEntry>();

		public override void Start()
		{
			base.Start();
			this._pathSteering.RampUpDistance = 0.2f;
			this._pathSteering.MinSpeed = 0.5f;
			this._pathSteering.StopDistance = 0.15f;
			this._pathSteering.ReduceSpeedWhenOffPath = false;
		}

		public override IMecaWrapper CreateMecaWrapper()
		{
			return new SimpleMecaWrapper();
		}

		public override void Update()
		{
			base.Update();
			foreach (WheelEntry w in WheelSet)
			{
				w.Pos = w.Bone.position;
			}


		}

		public void LateUpdate()
		{
			Vector3 heading = this.gameObject.transform.forward;
			foreach (WheelEntry w in WheelSet)
			{
				Vector3 diff = w.Bone.position - w.Pos;
				float changeForwards = Vector3.Dot(diff, heading);
				// Arc length times 360 over the circumference gives degrees, so 0.1 forward on a
				// 0.5 wheel gives 36 / 1.571 ≈ 22.9.
				float rotationFactor = (changeForwards * 360f) / (Mathf.PI * w.Diameter);
				// DeltaAngle(0, x) wraps the summed angle into -180..180.
				w.Angle = (Mathf.DeltaAngle(0, w.Angle + rotationFactor));
				w.Bone.localRotation = Quaternion.AngleAxis(w.Angle, Vector3.right);
			}
		}
	}
}
