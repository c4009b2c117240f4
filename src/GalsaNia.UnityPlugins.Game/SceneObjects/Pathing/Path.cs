/*
 * Builds a character's route from a list of points into nodes of three kinds: walk, teleport and
 * animation. Create scans consecutive point pairs and asks the scene portals whether a pair
 * crosses a portal. A crossing becomes a transition-animation node if the agent has that clip,
 * otherwise a teleport. Points that cross no portal become walk nodes. JoinFront and JoinBack
 * attach endpoints only when they are more than 0.05 units from the existing ends. Length measures
 * the route on the horizontal plane only, and GetNext finds the node after a teleport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.UnityPlugins.Game.Behaviours;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.SceneObjects.Pathing
{
    public class WalkNode : IPathNode
    {
        public Vector3 Position;
        public WalkNode(Vector3 pos) { Position = pos; }
        public float Distance(Vector3 pos) { return Vector3.Distance(pos, Position); }
        public Vector3 TargetPosition { get { return Position;} }
    }
    public class TeleportNode : IPathNode
    {
        public Vector3 FromPosition;
        public Vector3 ToPosition;
        public TeleportNode(Vector3 from, Vector3 to) { FromPosition = from; ToPosition = to; }
        /// <summary>
        /// The nearer of the two endpoints counts, so a position at either side of the jump matches
        /// the node.
        /// </summary>
        public float Distance(Vector3 pos) { var d1 = Vector3.Distance(pos, FromPosition); var d2 = Vector3.Distance(pos, ToPosition); return Mathf.Min(d1, d2); }
        public Vector3 TargetPosition { get { return ToPosition;} }
    }
    public class AnimationNode : IPathNode
    {
        public AnimationClip Clip;
        public AnimationReference Reference;
        public AnimationNode(AnimationClip clip, AnimationReference reference) { Clip = clip; Reference = reference; }
		/// <summary>
		/// The animation's reference position at normalized time 0 is its start, and at time 1 its
		/// end. Distance uses whichever is nearer.
		/// </summary>
		public float Distance(Vector3 pos) { var d1 = Vector3.Distance(pos, AnimoPosition); var d2 = Vector3.Distance(pos, TargetPosition); return Mathf.Min(d1, d2); }
		public Vector3 AnimoPosition { get { return Reference.GetNormalizedReferencePosition(0f); } }
		public Quaternion AnimoRotation { get { return Reference.GetNormalizedReferenceRotation(0f); } }
		public Vector3 TargetPosition { get { return Reference.GetNormalizedReferencePosition(1f); } }
    }
		
	/// <summary>
	/// Path object contains a list of walk and teleport nodes
	/// </summary>
	public class Path
	{
		public List<IPathNode> Nodes = new List<IPathNode>();
		/// <summary>
		/// Inserts a walk node at the start only when the path is empty or the first node is more
		/// than 0.05 units away, so a start on top of the path adds no duplicate.
		/// </summary>
		public void JoinFront(Vector3 start) { if (Nodes.Count == 0 || Nodes.First().Distance(start) > 0.05f) Nodes.Insert(0, new WalkNode(start)); }
		public void JoinBack(Vector3 target) { if (Nodes.Count == 0 || Nodes.Last().Distance(target) > 0.05f) Nodes.Add(new WalkNode(target)); }
		public static Path Create(Vector3[] nodes, List<ScenePortal> portals, SceneCharacter agent)
		{
			Path p = new Path ();

			// Each loop pass dequeues p1 and only peeks p2, so p2 is still in the queue to start
			// the next pair unless a portal consumes it.
			Queue<Vector3> points = new Queue<Vector3> (nodes);
			while (points.Count > 1) { 
				Vector3 p1 = points.Dequeue(); 
				Vector3 p2 = points.Peek ();

				ScenePortal portal = portals.Find (s=>s.Match(p1,p2));
				if (portal != null) {
					// The portal's far point is used up by this node. For points A, B, C where a
					// portal matches B to C, the result is Walk(A) and then a node from B to C,
					// leaving the queue empty.
					points.Dequeue ();
					if (portal.HasTransitionAnimation (p1)) {
						string animation = portal.GetTransitionAnimationName (p1);
						AnimationClip clip;
						AnimationReference reference;
						if (agent.GetAnimation (animation, out clip, out reference)) {
							p.Nodes.Add (new AnimationNode (clip, reference));
							continue;
						} else Debug.LogWarning("Unable to set Portal Transiton animation '" + animation + "' for agent '" + agent.Identifier.AssetId + "'");
					}
					// A teleport also serves as the fallback when the agent lacks the transition
					// clip.
					p.Nodes.Add (new TeleportNode (p1, p2));
				} else p.Nodes.Add (new WalkNode (p1));
			}

			// A single point is left only when the last pair crossed no portal. It is attached as
			// the final walk node.
			if (points.Count > 0) 
				p.JoinBack (points.Dequeue ());
	
			return p;
		}

		public float Length
		{
			get {
				float length = 0;
				for (int i = 1; i < Nodes.Count; i++)
				{
					// The y component is zeroed, so height changes add nothing to the length.
					// Consecutive nodes are compared by their target positions.
					var w = Nodes[i].TargetPosition - Nodes[i-1].TargetPosition; w.y = 0;
					length += w.magnitude;
				}
				return length;
			}
		}
		
		public IPathNode GetNext(TeleportNode tpNode)
		{
			var i = Nodes.IndexOf(tpNode);
			// Returns null when tpNode is not in the list or is the last node.
			return (i >= 0 && i + 1 < Nodes.Count) ? Nodes[i+1] : null;
		}
	}
}
