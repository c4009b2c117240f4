/*
 * IMedia that forwards Play, Pause and Stop to its AudioSource; Init does nothing, isPlaying
 * always reports true and Texture is always null.
 */
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Media
{
	public class DefaultVideo : IMedia
	{
		String _resource = null;
		AudioSource _audio = null;

		public DefaultVideo (String resource, AudioSource audio)
		{
			_resource = resource;
			_audio = audio;
		}

		#region IMedia implementation
		public void Init ()
		{

		}

		public void Play ()
		{
			_audio.Play();
		}

		public void Pause ()
		{
			_audio.Pause();
		}

		public void Stop ()
		{
			_audio.Stop();
		}

		public bool isPlaying
		{
			get
			{
				return true;
			}
		}

		public Texture Texture
		{
			get
			{
				return null;
			}
		}
		#endregion


	}
}
