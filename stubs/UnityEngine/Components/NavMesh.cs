// Stand-in for UnityEngine's navigation: no baked mesh exists here, so every position is on it and paths are straight lines.
namespace UnityEngine
{
	/// <summary>
	/// A NavMeshAgent moves only when it is queried, commanded or updated. It first steps toward
	/// its destination for the Time.time passed, so its position lags until then.
	/// </summary>
	public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

	public struct NavMeshHit
	{
		public Vector3 position { get; internal set; }
		public float distance { get; internal set; }
		public bool hit { get; internal set; }
	}

	public sealed class NavMeshPath
	{
		public Vector3[] corners { get; internal set; } = new Vector3[0];
		public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
	}

	public sealed class NavMesh
	{
		public const int AllAreas = -1;

		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			hit = new NavMeshHit { position = sourcePosition, distance = 0f, hit = true };
			return true;
		}

		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
		{
			path.corners = new[] { sourcePosition, targetPosition };
			path.status = NavMeshPathStatus.PathComplete;
			return true;
		}
	}

	public sealed class NavMeshAgent : Behaviour
	{
		Vector3 _destination;
		bool _hasPath, _stopped;
		float _stamp;

		public float speed { get; set; } = 3.5f;
		public float stoppingDistance { get; set; }
		/// <summary>
		/// Always false because paths here are ready at once, while Unity can leave a path pending
		/// over several frames.
		/// </summary>
		public bool pathPending { get { return false; } }

		public Vector3 destination
		{
			get { Advance(); return _hasPath ? _destination : transform.position; }
			set { SetDestination(value); }
		}

		public bool hasPath { get { Advance(); return _hasPath; } }

		public float remainingDistance
		{
			get { Advance(); return _hasPath ? Vector3.Distance(transform.position, _destination) : 0f; }
		}

		public Vector3 velocity
		{
			get { Advance(); return Moving ? (_destination - transform.position).normalized * speed : Vector3.zero; }
		}

		bool Moving { get { return _hasPath && !_stopped && enabled && Vector3.Distance(transform.position, _destination) > stoppingDistance; } }

		public bool SetDestination(Vector3 target)
		{
			Advance();
			_destination = target;
			_hasPath = true;
			return true;
		}

		public void Stop() { Advance(); _stopped = true; }
		public void Resume() { Advance(); _stopped = false; }

		public bool Warp(Vector3 newPosition)
		{
			Advance();
			transform.position = newPosition;
			_hasPath = false;
			return true;
		}

		void Update() { Advance(); }

		// the agent walks straight at its speed, turned to its way, for the scene time passed since it was last moved
		void Advance()
		{
			float now = Time.time, dt = now - _stamp;
			_stamp = now;
			if (dt <= 0f || !Moving) return;
			Vector3 pos = transform.position, dir = _destination - pos;
			float step = speed * dt;
			transform.position = step >= dir.magnitude - stoppingDistance ? _destination - dir.normalized * stoppingDistance : pos + dir.normalized * step;
			dir.y = 0f;
			if (dir.sqrMagnitude > 0f) transform.rotation = Quaternion.LookRotation(dir);
		}
	}

	public sealed class NavMeshObstacle : Behaviour { }

	public sealed class OffMeshLink : Component
	{
		public Transform startTransform { get; set; }
		public Transform endTransform { get; set; }
		public bool biDirectional { get; set; } = true;
	}
}
