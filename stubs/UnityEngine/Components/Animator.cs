// Stand-in for UnityEngine's Mecanim (Animator and its controllers): state names, parameters and clocks, no poses.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// For each layer, Animator keeps the played state's hash, its name and a normalized time. That
	/// time grows by speed times the Time.time passed, divided by the state's length, which comes
	/// from an override controller's clip or is 1 second.
	/// </summary>
	public struct AnimatorStateInfo
	{
		internal string _name;
		internal int _nameHash;
		internal float _length, _normalizedTime;

		public int nameHash { get { return _nameHash; } }
		public float length { get { return _length; } }
		public float normalizedTime { get { return _normalizedTime; } }

		public bool IsName(string name) { return name == _name || name == "Base Layer." + _name; }
	}

	public struct MatchTargetWeightMask
	{
		public MatchTargetWeightMask(Vector3 positionXYZWeight, float rotationWeight) { this.positionXYZWeight = positionXYZWeight; this.rotationWeight = rotationWeight; }
		public Vector3 positionXYZWeight { get; set; }
		public float rotationWeight { get; set; }
	}

	public class RuntimeAnimatorController : Object { }

	public sealed class AnimatorOverrideController : RuntimeAnimatorController
	{
		readonly Dictionary<string, AnimationClip> _clips = new Dictionary<string, AnimationClip>();

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public AnimationClip this[string name]
		{
			get { AnimationClip c; return _clips.TryGetValue(name, out c) ? c : null; }
			set { _clips[name] = value; }
		}
	}

	public sealed class Animator : Behaviour
	{
		class Layer { public string name; public int hash; public float normalizedTime; }

		const float DefaultLength = 1f;
		readonly Dictionary<int, Layer> _layers = new Dictionary<int, Layer>();
		readonly Dictionary<int, string> _names = new Dictionary<int, string>();
		readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();
		float _stamp, _speed = 1f;

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public float speed { get { return _speed; } set { Sync(); _speed = value; } }
		/// <summary>
		/// Always zero, since nothing is animated, while Unity reports the root motion of the last
		/// frame.
		/// </summary>
		public Vector3 deltaPosition { get { return Vector3.zero; } }
		public int layerCount { get { return System.Math.Max(1, _layers.Count); } }

		/// <summary>
		/// string.GetHashCode gives hash values that differ from Unity's Animator.StringToHash.
		/// </summary>
		static int Hash(string name) { return name.GetHashCode(); }

		// a state's length is the length of the clip the override controller puts in it
		float LengthOf(string state)
		{
			var over = runtimeAnimatorController as AnimatorOverrideController;
			AnimationClip clip = over != null && state != null ? over[state] : null;
			return clip != null && clip.length > 0f ? clip.length : DefaultLength;
		}

		void Advance(float dt)
		{
			foreach (Layer l in _layers.Values) l.normalizedTime += dt * _speed / LengthOf(l.name);
		}

		void Sync()
		{
			float now = Time.time, dt = now - _stamp;
			_stamp = now;
			if (dt > 0f && enabled) Advance(dt);
		}

		public void Update(float deltaTime) { Sync(); Advance(deltaTime); }

		public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
		public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }

		public void Play(string stateName, int layer, float normalizedTime)
		{
			_names[Hash(stateName)] = stateName;
			Play(Hash(stateName), layer, normalizedTime);
		}

		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			Sync();
			Layer l;
			if (layer < 0) layer = 0;
			if (!_layers.TryGetValue(layer, out l)) _layers[layer] = l = new Layer();
			if (l.hash != stateNameHash || l.name == null) { l.normalizedTime = 0f; l.hash = stateNameHash; }
			string name;
			l.name = _names.TryGetValue(stateNameHash, out name) ? name : "";
			if (!float.IsNegativeInfinity(normalizedTime)) l.normalizedTime = normalizedTime;
		}

		public void CrossFade(string stateName, float transitionDuration) { CrossFade(stateName, transitionDuration, -1, float.NegativeInfinity); }

		/// <summary>
		/// This jumps to the state at once, ignoring transitionDuration, while Unity blends into
		/// it.
		/// </summary>
		public void CrossFade(string stateName, float transitionDuration, int layer, float normalizedTime)
		{
			Play(stateName, layer, normalizedTime);
		}

		public bool IsInTransition(int layerIndex) { return false; }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			Sync();
			Layer l;
			if (!_layers.TryGetValue(layerIndex, out l)) return new AnimatorStateInfo { _length = DefaultLength };
			return new AnimatorStateInfo { _name = l.name, _nameHash = l.hash, _length = LengthOf(l.name), _normalizedTime = l.normalizedTime };
		}

		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }

		public void SetBool(string name, bool value) { _parameters[name] = value; }
		public bool GetBool(string name) { object v; return _parameters.TryGetValue(name, out v) && v is bool && (bool)v; }
		public void SetFloat(string name, float value) { _parameters[name] = value; }
	}
}
