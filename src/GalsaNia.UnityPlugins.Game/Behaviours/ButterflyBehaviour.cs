/*
 * Puts a copy of Prefab under each node in OtherNodes and under each child of GroupNode, then
 * drives each copy's "Fly Slow" clip by hand. Each Buffy samples its clip at its own time, which
 * advances by a smoothed speed. A Buffy moves between Still, Idle and Flying after random delays.
 * Movement of its parent node switches it to Flying, with a speed tied to the distance moved.
 */
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.Util;

using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours {
	[AddComponentMenu("GalsaNia/FX/Butterfly")]
	public class ButterflyBehaviour : MonoBehaviour {
		public GameObject Prefab;
		public Transform GroupNode;
		public List<GameObject> OtherNodes;

		List<Buffy> Buffies = new List<Buffy>();

		private class Buffy {
			public GameObject GO;
			AnimationClip _clip;
			float _time;
			float _delay;
			float _targetSpeed;
			ContinuousFloat _speed = new ContinuousFloat(0, 5, 0, 4);

			enum State {
				Still,
				Idle,
				Flying
			}
			State _state;
			Vector3 _oldPos;

			public Buffy(GameObject go, string loopAnimName) {
				GO = go;
				_clip = go.animation[loopAnimName].clip;
				_targetSpeed = 0;
				_delay = Random.Range(0f, 10f);
				_state = State.Still;
			}

			public void Update(float dt) {
				var localPos = GO.transform.parent.localPosition;
				var dist = Vector3.Distance(localPos, _oldPos);
				_oldPos = localPos;
				// Movement faster than 0.05 units per second counts as flight. The _time > 0 check
				// skips the first frame, when _oldPos is still zero. For example, a move of 0.1
				// sets the target speed to 2 + 5 * 0.1 = 2.5.
				if (_time > 0 && dist > .05f * dt) {
					_state = State.Flying;
					_targetSpeed = 2 + 5 * dist;
					_delay = Random.Range(0, 1.2f);
				}

				_speed.Change(_targetSpeed, dt);

				if (_delay > 0) _delay -= dt;
				else {
					if (_state == State.Still) {
						_state = State.Idle;
						_delay = Random.Range(.5f, 1.5f);
						_targetSpeed = Random.Range(1f, 2f);
					} else if (_state == State.Idle) {
						_state = State.Still;
						_delay = Random.Range(0f, 15f);
						_targetSpeed = 0;
					} else if (_state == State.Flying) {
						_state = State.Still;
						_delay = Random.Range(5f, 10f);
						_targetSpeed = 0;
					}
				}
				// Taking the remainder by the clip length keeps the sampled time inside the clip.
				// With a speed of 0, the pose holds still.
				_time = (_time + dt * _speed.Value) % _clip.length;
				GO.SampleAnimation(_clip, _time);
			}
		}

		public void Awake() {
			foreach (var go in OtherNodes) AddBuffy(go.transform);
			for (int i = 0; i < GroupNode.childCount; ++i) {
				var t = GroupNode.GetChild(i);
				AddBuffy(t);
			}
		}

		private void AddBuffy(Transform trx) {
			var buffy = Instantiate(Prefab) as GameObject;
			var t = buffy.transform;
			t.parent = trx;
			t.localPosition = Vector3.zero;
			t.localRotation = new Quaternion();
			Buffies.Add(new Buffy(buffy, "Fly Slow"));
		}

		public void Update() {
			foreach (var buffy in Buffies) buffy.Update(Time.deltaTime);
		}
	}
}
