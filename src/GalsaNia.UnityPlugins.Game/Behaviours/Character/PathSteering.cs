/*
 * Steers an avatar along a node path by turning it each frame into a move speed and a signed move
 * angle, which the avatar controller reads through the IMecaDriver queries. Start installs a path
 * and a completion callback, and Update must run every frame. Each Update snaps the avatar to the
 * nearest point on the path. It hands control to animation-node or teleport-node handling when the
 * next node is one of those, and otherwise aims half a unit ahead and slows toward the goal. The
 * callback fires once, with Success on arrival or Canceled when Abort or a later Start replaces
 * the path.
 */
using System.Linq;
using GalsaNia.UnityPlugins.Game.SceneObjects.Pathing;
using UnityEngine;
namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
	public class PathSteering : IMecaDriver
	{
		private const float AHEAD_DISTANCE = 0.5f;
		private const float DEFAULT_STOP_DISTANCE = 0.4f;
		/// <summary>
		/// Degrees: an absolute move angle above this asks for a turn-around, e.g. -120 does and
		/// -100 does not.
		/// </summary>
		private const float TURN_AROUND_THRESHOLD = 110;
		private const float RAMP_UP_DISTANCE = 0.6f;
		private const float SKIP_EXTRA_TOLERANCE = 0.2f;
		private const float DEFAULT_MIN_SPEED = 0.5f;
		private const float OFF_PATH_MIN_SPEED = 0.5f;
		private const float TELEPORT_THRESHOLD = 0.25f;

		public float StopDistance {
			get {
				return _stopDistance;
			}
			set {
				_stopDistance = value;
			}
		}

		public float MinSpeed {
			get {
				return _minSpeed;
			}
			set {
				_minSpeed = value;
			}
		}

		public float RampUpDistance {
			get {
				return _rampUpDistance;
			}
			set {
				_rampUpDistance = value;
			}
		}

		public GalsaNia.UnityPlugins.Game.SceneObjects.Pathing.Path Path {
			get {
				return this._path;
			}
		}

		public bool ReduceSpeedWhenOffPath = true;

		private bool _forceMotion = false;
		private float _stopDistance = DEFAULT_STOP_DISTANCE;
		private float _minSpeed = DEFAULT_MIN_SPEED;
		private float _rampUpDistance = RAMP_UP_DISTANCE;

		private float _speed = 0.0f;
		private float _angle = 0.0f;
		private float _positionTolerance = 0.0f;
		/// <summary>
		/// Largest distance to goal seen since Start; ramp-up progress is measured from it.
		/// </summary>
		private float _initialDistanceToGoal = 0.0f;

		private IAvatarController _avatar;
		private GalsaNia.UnityPlugins.Game.SceneObjects.Pathing.Path _path;
		/// <summary>
		/// Desired final facing from SetTargetRotation; it shortens the stop distance when the
		/// avatar faces away from it.
		/// </summary>
		private Vector3? _targetForward = null;
		private ApplicationActionCompleteCallback _callback;


		private Vector3? _matchPosition;
		private Quaternion? _matchRotation;

		/// <summary>
		/// Animation node phases: walk to its position, stop and turn to its rotation, play its
		/// clip, then back to None.
		/// </summary>
		private enum AnimationNodeState
		{
			None,
			Walk,
			Stop,
			Animate,
		}
		private AnimationNodeState _animNodeState = AnimationNodeState.None;
		private AnimationNode _animNode = null;

		public PathSteering( IAvatarController avatar )
		{
			_path = null;
			this._avatar = avatar;
		}

		public void Start( GalsaNia.UnityPlugins.Game.SceneObjects.Pathing.Path path, ApplicationActionCompleteCallback callback )
		{
			// A new path is accepted only when no animation node is in progress; the previous
			// callback then receives Canceled first.
			if ( Abort() )
			{
				_path = path;

				_callback = callback;

				_positionTolerance = 0.0f;
				_targetForward = null;

				_initialDistanceToGoal = GetDistanceToGoal();
			}
			else if ( callback != null ) callback( ApplicationActionResult.Failed );
		}

		public bool Abort()
		{
			// Refuses while an animation node is being walked to, stopped at or played, so that
			// sequence runs to its end.
			if ( _animNodeState == AnimationNodeState.None )
			{
				InvokeCallback( ApplicationActionResult.Canceled );
				_path = null;
				return true;
			}
			return false;
		}

		private void InvokeCallback( ApplicationActionResult result )
		{
			if ( _callback != null )
			{
				// Clearing the field before the call means each callback runs at most once, even
				// if it calls back in here.
				ApplicationActionCompleteCallback callback = _callback;
				_callback = null;
				callback( result );
			}
		}

		public void SetStopDistance( float posTolerance, bool forceMotion = false )
		{
			_positionTolerance = posTolerance;
			_forceMotion = forceMotion;
		}

		public void SetTargetRotation( Quaternion targetRotation )
		{
			_targetForward = targetRotation * Vector3.forward;
		}

		public bool IsRequested {
			get {
				return _path != null;
			}
		}

		/// <summary>
		/// Quintic smootherstep of the clamped fraction: 0 at min, 1 at max, flat at both ends; t =
		/// 0.5 gives 0.5.
		/// </summary>
		private float SmoothStep( float min, float max, float value )
		{
			var t = Mathf.Clamp01( ( value - min ) / ( max - min ) );
			return t * t * t * ( t * ( t * 6 - 15 ) + 10 );
		}

		private float LinearStep( float min, float max, float value )
		{
			return Mathf.Clamp01( ( value - min ) / ( max - min ) );
		}

		public void Update()
		{
			if ( _path == null )
			{
				_angle = 0.0f;
				_speed = 0.0f;
				return;
			}

			_matchRotation = null;
			_matchPosition = null;

			var node = GetPathNode();

			// Animation nodes take precedence over teleports; a handler returning true has already
			// set speed and angle.
			if ( HandleAnimationNode( node as AnimationNode ) ) return;
			if ( HandleTeleportNode( node as TeleportNode ) ) return;


			// With forced motion, arrival is not declared while the avatar is idle.
			bool doMove = _forceMotion ? _avatar.GetMotionState() != MotionState.Idle : true;
			_speed = CalculateWalkSpeed();

			var pathPos = GetPathPosition( AHEAD_DISTANCE );
			// The angle points at a spot half a unit ahead along the path, so turning begins
			// before a corner is reached.
			_angle = GetPositionAngleDegree( pathPos );

			// With the default MinSpeed, only the distance factor in CalculateWalkSpeed can drop
			// this low, so this marks arrival at the stop distance.
			if ( doMove && _speed <= 0.05f )
			{
				InvokeCallback( ApplicationActionResult.Success );

				_path = null;
				_speed = 0.0f;
				_angle = 0.0f;
			}
		}

		public bool IsStandTurnRequested()
		{
			return false;
		}

		public bool IsStopRequested()
		{
			return _path == null || _animNodeState == AnimationNodeState.Stop;
		}

		public bool IsWalkRequested()
		{
			return _path != null && (_animNodeState == AnimationNodeState.Walk || _animNodeState == AnimationNodeState.None);
		}

		public bool IsTurnAroundRequested()
		{
			return Mathf.Abs( _angle ) > TURN_AROUND_THRESHOLD;
		}

		public bool IsStepRequested()
		{
			return false;
		}

		public bool IsAnimationRequested()
		{
			return _animNodeState == AnimationNodeState.Animate;
		}

		public AnimationClip CurrentClip {
			get {
				return _animNodeState == AnimationNodeState.Animate ? _animNode.Clip : null;
			}
		}

		public float CurrentClipFadeTime {
			get {
				return SKIP_EXTRA_TOLERANCE;
			}
		}

		public bool NextClip()
		{
			return false;
		}

		public float MatchScale {
			get {
				return ( _animNodeState == AnimationNodeState.Animate || _animNodeState == AnimationNodeState.Stop ) ? 3.0f : 1.0f;
			}
		}

		public bool IsMatchRequired( out Vector3? pos, out Quaternion? rot )
		{
			// While stopping or playing at an animation node, the pose comes from the node's
			// reference at the clip's normalized time; otherwise the teleport match set in this
			// frame's Update is returned, if any.
			if ( _animNodeState == AnimationNodeState.Animate || _animNodeState == AnimationNodeState.Stop )
			{
				var normTime = _avatar.GetAnimationNormalizedTime( _animNode.Clip );
				pos = _animNode.Reference.GetNormalizedReferencePosition( normTime );
				rot = _animNode.Reference.GetNormalizedReferenceRotation( normTime );
				return true;
			}
			else
			{
				pos = _matchPosition;
				rot = _matchRotation;
				return _matchPosition != null;
			}
		}

		public float Step {
			get {
				return 0.0f;
			}
		}

		public float Strafe {
			get {
				return 0.0f;
			}
		}

		public float MoveSpeed {
			get {
				return _speed;
			}
		}

		public float MoveAngle {
			get {
				return _angle;
			}
		}


		/// <summary>
		/// Floor distance from the avatar to its snapped point plus the remaining segments; e.g.
		/// 0.3 off the path, 1 left in this segment and one 2-unit segment gives 3.3.
		/// </summary>
		public float GetDistanceToGoal()
		{
			if ( _path == null ) return 0.0f;

			Vector3 pos = _avatar.GetPosition();
			Vector3 result;
			result = default(Vector3);

			int nextIndex = -1;
			if ( !SnapToPath( pos, ref result, ref nextIndex ) ) return 0.0f;

			float distance = FloorPlaneDistance( result, pos );
			for ( int i = nextIndex; i < _path.Nodes.Count; ++i )
			{
				Vector3 lastTarget = _path.Nodes[i].TargetPosition;
				distance += FloorPlaneDistance( lastTarget, result );
				result = lastTarget;
			}

			return distance;
		}

		/// <summary>
		/// Walks aheadDistance on from the snapped point; e.g. with 0.5 ahead and the next node 0.2
		/// away, it ends 0.3 into the following segment, or at the last node if the path runs out.
		/// </summary>
		public Vector3 GetPathPosition( float aheadDistance )
		{
			Vector3 pos = _avatar.GetPosition();
			if ( _path == null ) return pos;

			int nextIndex = 0;
			SnapToPath( pos, ref pos, ref nextIndex );

			while ( aheadDistance > 0.0f && nextIndex < _path.Nodes.Count )
			{
				var nextTarget = _path.Nodes[nextIndex++].TargetPosition;
				var distToTarget = FloorPlaneDistance( nextTarget, pos );

				if ( distToTarget < aheadDistance )
				{
					pos = nextTarget;
					aheadDistance -= distToTarget;
				}
				else
				{
					pos += ( nextTarget - pos ) * ( aheadDistance / distToTarget );
					aheadDistance = 0.0f;
				}
			}
			return pos;
		}

		/// <summary>
		/// Tolerances under 0.2 never skip; with the default stop distance and tolerance 0.3, paths
		/// shorter than 0.2 + 0.4 + 0.3 = 0.9 qualify.
		/// </summary>
		public bool IsPathWithinSkipTolerance( GalsaNia.UnityPlugins.Game.SceneObjects.Pathing.Path path, float posTolerance )
		{
			if ( posTolerance < SKIP_EXTRA_TOLERANCE ) return false;
			return path.Length < ( SKIP_EXTRA_TOLERANCE + StopDistance + posTolerance );
		}

		public bool IsTalkGestureRequested()
		{
			return false;
		}

		private bool HandleTeleportNode( TeleportNode node )
		{
			if ( node == null ) return false;

			TeleportNode teleport = node;

			Vector3 pos = _avatar.GetPosition();
			float distFrom = FloorPlaneDistance( pos, teleport.FromPosition );
			float distTo = FloorPlaneDistance( pos, teleport.TargetPosition );

			// Once nearer the target than the start, the teleport has happened and normal steering
			// resumes.
			if ( distFrom > distTo ) return false;

			if ( distFrom < TELEPORT_THRESHOLD )
			{
				_matchPosition = teleport.TargetPosition;

				var nextNode = _path.GetNext( teleport );
				if ( nextNode != null )
				{
					var rot = Quaternion.LookRotation( nextNode.TargetPosition - teleport.TargetPosition, Vector3.up );
					var floorRot = Quaternion.FromToRotation( rot * Vector3.up, Vector3.up );

					_matchRotation = floorRot * rot;
				}
			}
			else
			{
				_angle = GetPositionAngleDegree( teleport.FromPosition );
				_speed = GetSpeedByAngle( _angle );
			}

			return true;

		}

		private bool HandleAnimationNode( AnimationNode node )
		{
			// A node that just finished is still stored in _animNode, so it is not started again
			// while it stays next on the path.
			if ( _animNodeState == AnimationNodeState.None && ( node == null || _animNode == node ) ) return false;

			if ( _animNodeState == AnimationNodeState.None )
			{
				_animNode = node;
				_animNodeState = AnimationNodeState.Walk;
			}

			if ( _animNodeState == AnimationNodeState.Walk )
			{
				float distance = FloorPlaneDistance( _avatar.GetPosition(), _animNode.AnimoPosition );
				if ( distance <= StopDistance + _positionTolerance ) _animNodeState = AnimationNodeState.Stop;
				else
				{
					_angle = GetPositionAngleDegree( _animNode.AnimoPosition );

					float stopDistance = StopDistance + _positionTolerance;
					float speedByAngle = GetSpeedByAngle( _angle );
					// From 0.5 at the stop distance up to 1 at twice it; e.g. stop distance 0.4
					// and 0.6 away gives 0.75.
					float speedByDist = 0.5f + 0.5f * SmoothStep( stopDistance, 2 * stopDistance, distance );

					_speed = System.Math.Min( speedByDist, speedByAngle );

					return true;
				}
			}

			if ( _animNodeState == AnimationNodeState.Stop )
			{
				// Speed 0 with the remaining yaw as the angle turns the avatar in place; the clip
				// starts only once it is idle.
				var deltaRot = _animNode.AnimoRotation * Quaternion.Inverse( _avatar.GetRotation() );

				_angle = Mathf.DeltaAngle( 0.0f, deltaRot.eulerAngles.y );
				_speed = 0.0f;

				if ( _avatar.GetMotionState() == MotionState.Idle ) _animNodeState = AnimationNodeState.Animate;
				else return true;
			}

			if ( _animNodeState == AnimationNodeState.Animate )
			{
				float normTime = _avatar.GetAnimationNormalizedTime( _animNode.Clip );
				// The clip counts as done slightly early, e.g. 0.95 for a reference Length of 10;
				// returning false then lets normal walking run this same Update.
				float completenessThreshold = 1.0f - 0.5f / _animNode.Reference.Length;
				if ( normTime >= completenessThreshold ) _animNodeState = AnimationNodeState.None;
				else return true;
			}

			return false;
		}

		/// <summary>
		/// 1 when heading straight, falling linearly to 0.5 at 30 degrees or more; 15 degrees gives
		/// 0.75.
		/// </summary>
		private float GetSpeedByAngle( float _angle )
		{
			return 1.0f - 0.5f * ( System.Math.Min( 30.0f, System.Math.Abs( _angle ) ) / 30.0f );
		}

		private float CalculateWalkSpeed()
		{
			var stopDist = GetBestStopDistance();
			var distanceToGoal = GetDistanceToGoal();
			// Only grows, so being pushed further from the goal raises the baseline rather than
			// making progress negative.
			_initialDistanceToGoal = System.Math.Max( _initialDistanceToGoal, distanceToGoal );

			// Short paths cap the top speed: an initial distance of 1.2 gives 0.6, while 2 units
			// or more give 1.
			float rampUpMinSpeed = Mathf.Clamp( _initialDistanceToGoal * 0.5f, 0.5f, 1.0f );
			var distanceMovedFromStart = _initialDistanceToGoal - distanceToGoal;
			var rampUpSpeed = LinearStep( 0, RAMP_UP_DISTANCE, distanceMovedFromStart );

			// Ramp-up from MinSpeed to its cap over the first 0.6 units moved; with defaults, a
			// long path and 0.3 moved this gives 0.75.
			var rampUpSpeedToCheck = MinSpeed + (1.0f - MinSpeed) * rampUpMinSpeed * rampUpSpeed;
				
			var distanceSpeed = SmoothStep( stopDist, stopDist + rampUpMinSpeed * StopDistance, distanceToGoal );

			// Slow-down reaches 0 at the best stop distance, which triggers the arrival check in
			// Update.
			var distanceSpeedToCheck = (MinSpeed + (1.0f - MinSpeed) * rampUpMinSpeed) * distanceSpeed;

			float maxSpeed = 1.0f;
			if ( ReduceSpeedWhenOffPath )
			{
				var distToPath = GetDistanceToPath();

				// E.g. 0.1 off the path keeps 1, while 0.4 off caps at 0.7.
				maxSpeed = Mathf.Clamp( 1.1f - distToPath, 0.5f, 1.0f );
			}
			return System.Math.Min( maxSpeed, System.Math.Min(rampUpSpeedToCheck, distanceSpeedToCheck) );
		}


		private float GetBestStopDistance()
		{
			float fwScale = 1.0f;

			if ( _targetForward != null )
			{
				float dot = Vector3.Dot( _targetForward.Value, _avatar.GetForwardDir() );

				// From 1 when already facing the target direction to 0.7 when facing opposite; at
				// a right angle 0.85, so 0.34 with the default 0.4.
				fwScale = 0.85f + 0.15f * dot;
			}

			return fwScale * StopDistance + _positionTolerance;
		}

		private GalsaNia.UnityPlugins.Game.SceneObjects.Pathing.IPathNode GetPathNode()
		{
			if ( _path == null ) return null;

			int nextIndex = 0;
			Vector3 pos = _avatar.GetPosition();
			SnapToPath( pos, ref pos, ref nextIndex );

			if ( nextIndex < _path.Nodes.Count ) return _path.Nodes[nextIndex];
			return null;
		}

		private float GetDistanceToPath()
		{
			Vector3 pos = _avatar.GetPosition();
			Vector3 point = GetPathPosition( 0.0f );

			return FloorPlaneDistance( pos, point );
		}

		private float GetPositionAngleDegree( Vector3 position )
		{
			Vector3 posDir = ( position - _avatar.GetPosition() ).normalized;
			Vector3 myDir = _avatar.GetForwardDir();
			posDir.y = 0.0f;
			myDir.y = 0.0f;

			// Signed yaw from forward to target, wrapped to -180..180; forward +z with the target
			// at +x gives +90, so positive means to the right.
			var angle = System.Math.Atan2( myDir.z, myDir.x ) - System.Math.Atan2( posDir.z, posDir.x );
			return Mathf.DeltaAngle( 0.0f, (float) angle * Mathf.Rad2Deg );
		}

		private float FloorPlaneDistance( Vector3 a, Vector3 b )
		{
			Vector3 p = a - b;
			p.y = 0.0f;

			return p.magnitude;
		}

		/// <summary>
		/// Nearest point on the polyline by floor distance, trying the first node, the last node
		/// (nextIndex = count) and each segment's clamped projection; nextIndex is the winning
		/// segment's end node, and ties keep the earlier candidate.
		/// </summary>
		private bool SnapToPath( Vector3 pos, ref Vector3 result, ref int nextIndex )
		{
			if ( _path == null ) return false;

			int count = _path.Nodes.Count;

			if ( count == 0 ) return false;
			else if ( count == 1 )
			{
				result = _path.Nodes[0].TargetPosition;
				nextIndex = 0;
				return true;
			}
			else
			{
				result = _path.Nodes[0].TargetPosition;
				var minDist = FloorPlaneDistance( result, pos );
				nextIndex = 1;

				var last = _path.Nodes.Last().TargetPosition;
				var lastDist = FloorPlaneDistance( last, pos );

				if ( lastDist < minDist )
				{
					result = last;
					nextIndex = count;
					minDist = lastDist;
				}

				for ( int i = 0, j = 1; j < count; i++, j++ )
				{
					var p0 = _path.Nodes[i].TargetPosition;
					var p1 = _path.Nodes[j].TargetPosition;
					var d0 = p1 - p0;

					var posD0 = pos - p0;
					var dot = Mathf.Clamp( Vector3.Dot( posD0, d0.normalized ), 0.0f, d0.magnitude );
					var dp = p0 + d0.normalized * dot;

					var dist = FloorPlaneDistance( dp, pos );
					if ( dist < minDist )
					{
						result = dp;
						nextIndex = j;
						minDist = dist;
					}
				}

				return true;
			}
		}



	}
}
