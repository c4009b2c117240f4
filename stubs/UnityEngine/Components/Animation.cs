// Stand-in for UnityEngine's legacy animation (Animation, AnimationState, AnimationClip): clocks only, no poses.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Animation keeps a list of named clip states, and each state's clock moves only when it is
	/// read or changed, by the Time.time passed since its last stamp; no poses are sampled.
	/// </summary>
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	public class TrackedReference
	{
		// a reference whose engine object is gone (a removed state, a destroyed Animation) equals null, as in Unity
		internal virtual bool Alive { get { return true; } }

		public static bool operator ==(TrackedReference x, TrackedReference y)
		{
			bool xNull = ReferenceEquals(x, null) || !x.Alive, yNull = ReferenceEquals(y, null) || !y.Alive;
			return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
		}

		public static bool operator !=(TrackedReference x, TrackedReference y) { return !(x == y); }
		public static implicit operator bool(TrackedReference exists) { return exists != null; }
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return base.GetHashCode(); }
	}

	public sealed class AnimationClip : Object
	{
		public float length { get; internal set; }
		public float frameRate { get; set; } = 60f;
		public WrapMode wrapMode { get; set; }
	}

	public sealed class AnimationState : TrackedReference
	{
		readonly Animation _owner;
		float _time, _stamp;
		bool _enabled;

		internal AnimationState(Animation owner, AnimationClip clip, string name)
		{
			_owner = owner;
			this.clip = clip;
			this.name = name;
			wrapMode = clip.wrapMode;
		}

		public AnimationClip clip { get; private set; }
		public string name { get; set; }
		public float speed { get; set; } = 1f;
		public float weight { get; set; }
		public WrapMode wrapMode { get; set; }
		public float length { get { return clip.length; } }
		internal override bool Alive { get { return _owner != null && _owner.Has(this); } }

		public bool enabled
		{
			get { Advance(); return _enabled; }
			set { Advance(); _enabled = value; }
		}

		public float time
		{
			get { Advance(); return _time; }
			set { Advance(); _time = value; }
		}

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 1f; }
			set { time = value * length; }
		}

		// the clock runs on Time.time while the state is enabled; a Once clip stops and rewinds at its end
		internal void Advance()
		{
			float now = Time.time, dt = now - _stamp;
			_stamp = now;
			if (!_enabled || dt <= 0f || !_owner.enabled) return;
			_time += dt * speed;
			WrapMode mode = wrapMode == WrapMode.Default ? _owner.wrapMode : wrapMode;
			if ((mode == WrapMode.Once || mode == WrapMode.Default) && (_time >= length || _time < 0f))
			{
				_enabled = false;
				_time = 0f;
			}
		}

		internal void Start()
		{
			Advance();
			_enabled = true;
			weight = 1f;
		}

		internal void Stop()
		{
			Advance();
			_enabled = false;
			_time = 0f;
		}
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationState> _states = new List<AnimationState>();

		public AnimationClip clip { get; set; }
		public WrapMode wrapMode { get; set; }

		public AnimationState this[string name]
		{
			get { return _states.Find(s => s.name == name); }
		}

		internal bool Has(AnimationState state) { return _states.Exists(s => ReferenceEquals(s, state)); }

		public bool isPlaying
		{
			get { return _states.Exists(s => s.enabled); }
		}

		public bool IsPlaying(string name)
		{
			AnimationState s = this[name];
			return s != null && s.enabled;
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			RemoveState(newName);
			_states.Add(new AnimationState(this, clip, newName));
		}

		public void RemoveClip(AnimationClip clip) { _states.RemoveAll(s => s.clip == clip); }
		public void RemoveClip(string clipName) { RemoveState(clipName); }
		void RemoveState(string name) { _states.RemoveAll(s => s.name == name); }

		public AnimationClip GetClip(string name)
		{
			AnimationState s = this[name];
			return s != null ? s.clip : null;
		}

		public int GetClipCount() { return _states.Count; }

		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }

		/// <summary>
		/// Play stops every other state whatever the mode, since there are no layers, while Unity's
		/// StopSameLayer stops only states on the played state's layer.
		/// </summary>
		public bool Play(string animation, PlayMode mode)
		{
			AnimationState state = this[animation];
			if (state == null && clip != null && clip.name == animation) AddClip(clip, animation);
			state = this[animation];
			if (state == null) return false;
			foreach (AnimationState s in _states)
				if (s != state) s.Stop();
			state.Start();
			return true;
		}

		public void CrossFade(string animation) { Play(animation); }
		/// <summary>
		/// Both CrossFade overloads switch at once, like Play, and ignore fadeLength, while Unity
		/// blends the weights over the fade.
		/// </summary>
		public void CrossFade(string animation, float fadeLength) { Play(animation); }

		public void Stop() { foreach (AnimationState s in _states) s.Stop(); }

		public void Sample() { foreach (AnimationState s in _states) s.Advance(); }

		public IEnumerator GetEnumerator() { return _states.ToArray().GetEnumerator(); }
	}
}
