/*
 * Plays a looping movement sound for an object with a RoboController, easing volume and pitch up
 * while the controller reports walking and back down when it stops. SetComponent must run first:
 * it stores the SoundManager, finds the controller and calls SetUp, which spawns a silent source
 * at pitch 0.9; until then Update returns early.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.Character;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Audio
{
	[RequireComponent(typeof(RoboController))]
	public class RoboSoundController : MonoBehaviour, IApplicationComponentBehaviour<SoundManager>
	{
		public AudioClip movementClip;
		public float maxVolume;

		private RoboController _controller;
		private SoundManager _sndMgr;
		private AudioSource _audioSource;
		private Vector3 _oldPosition;

		public void SetComponent(SoundManager component)
		{
			_sndMgr = component;
			_controller = GetComponent<RoboController>();
			SetUp();
		}

		public void SetUp()
		{
			_audioSource = _sndMgr.InstantiateAudioSourcePrefab("DefaultStepSoundSource", gameObject).audio;

			_audioSource.volume = 0;
			_audioSource.pitch = 0.9f;
			_audioSource.clip = movementClip;
			_audioSource.loop = true;
			_audioSource.Play();

			_oldPosition = transform.position;
		}

		public void Update()
		{
			if (_audioSource == null)
				return;

			if (_controller.IsWalking)
			{
				// Volume rises at 8 units per second toward maxVolume times the effect volume, but
				// fades out at only 4, so starting is twice as quick as stopping.
				_audioSource.volume = Mathf.MoveTowards(_audioSource.volume, this.maxVolume * _sndMgr.GetEffectVolume(false), Time.deltaTime * 8f);
				_audioSource.pitch = Mathf.MoveTowards(_audioSource.pitch, 1.0f, Time.deltaTime * 0.8f);
			}
			else
			{
				_audioSource.volume = Mathf.MoveTowards(_audioSource.volume, 0, Time.deltaTime * 4f);
				_audioSource.pitch = Mathf.MoveTowards(_audioSource.pitch, 0.9f, Time.deltaTime * 0.4f);
			}
		}
	}
}
