/*
 * Simulates a swaying chain of joints, in edit mode too, built from the jointTargets transforms in
 * order. Initialize links each joint to its predecessor and runs on Awake, OnEnable, the
 * Reinitialize setter, and whenever joints is null. Each step resets every joint's local force to
 * globalForce, runs precision force passes from the first joint, then moves it with damping and
 * rigidity; gizmos draw joints, links and force vectors.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	[ExecuteInEditMode]
	public class BranchBehaviour : MonoBehaviour
	{
		public float damping = 0.98f;
		public float rigidity = 0.5f;

		public Vector3 globalForce = Vector3.zero;
		public bool showForces = true;
		public bool showJoints = true;

		public List<Transform> jointTargets;

		private List<BranchJoint> joints;

		public int precision;

		/// <summary>
		/// Inspector-style toggle: reading always gives false, and assigning any value rebuilds the
		/// chain.
		/// </summary>
		public bool Reinitialize
		{
			get { return false; }
			set { Initialize(); }
		}

		public void Awake()
		{
			Initialize();
		}

		public void Start()
		{
		}

		public Vector3 RootPosition
		{
			// Requires at least one joint target; the first joint is the root.
			get { return joints[0].CurrentPosition; }
		}

		private void OnEnable()
		{
			Initialize();
		}

		private void Initialize()
		{
			joints = new List<BranchJoint>();

			BranchJoint previous = null;
			int j = 0;
			foreach(Transform joint in jointTargets)
			{
				++j;
				var nextJoint = new BranchJoint(joint, previous, j);
				joints.Add(nextJoint);
				if(previous != null)
				{
					previous.Child = nextJoint;
					// Every joint after the first is reparented to this transform; the root keeps
					// its own parent.
					joint.parent = transform;
				}
				previous = nextJoint;
			}
		}
		
		
		private Transform GetChildByIndex(int index)
		{
			string indexStr = index.ToString();
			if(index < 10)
			{
				indexStr = "0" + indexStr;
			}
			int count = transform.childCount;
			for(int i = 0; i < count; ++i)
			{
				Transform t = transform.GetChild(i);
				if (t.name.Substring(t.name.Length - 2) == indexStr)
					return t;
			}
			return null;
		}
		

		public void Update()
		{
			// The step is the smaller of fixedDeltaTime and 0.001 seconds, whatever the frame
			// time; with fixedDeltaTime 0.02 each frame advances 0.001. Frames with zero deltaTime
			// skip the simulation.
			if(Time.deltaTime > 0)
				UpdateBySeconds(Time.fixedDeltaTime < .001f ? Time.fixedDeltaTime : .001f);
		}

		public void UpdateBySeconds(float seconds)
		{
			if(joints == null)
				Initialize();

			//Apply local gravity
			foreach(BranchJoint joint in joints)
			{
				joint.ResetLocalForce();
				joint.AddToLocalForce(globalForce);
			}

			for(int i = 0; i < precision; ++i)
				joints[0].CalculateForces();

			joints[0].Move(Vector3.zero, seconds, damping, rigidity);
		}

		public void OnDrawGizmos()
		{
			if(joints == null)
				Initialize();

			foreach(BranchJoint joint in joints)
			{
				if(showJoints)
				{
					Gizmos.color = Color.white;
					Gizmos.DrawWireSphere(joint.CurrentPosition, 0.1f);
					Gizmos.DrawLine(joint.ParentPosition, joint.CurrentPosition);

					if(showForces)
					{
						Gizmos.color = Color.cyan;
						Gizmos.DrawLine(joint.CurrentPosition, joint.CurrentPosition + joint.TranslationForce);
						Gizmos.color = Color.yellow;
						Gizmos.DrawLine(joint.CurrentPosition, joint.CurrentPosition + joint.AngularForce);
						Gizmos.color = Color.magenta;
						Gizmos.DrawLine(joint.CurrentPosition, joint.CurrentPosition + joint.AngularVelocity);
					}
				}
			}
		}
	}
}
