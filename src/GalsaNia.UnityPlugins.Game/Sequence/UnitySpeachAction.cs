/*
 * Plays a spoken-text asset as a sequence action. Start may show its subtitle, then asks the sound
 * manager to play it, and the action is marked done from the completion callback. Skip and Abort
 * cancel the sound, and Abort and Complete clear the subtitle. SetApplication must be called
 * first, since every method uses the application's managers.
 */
using System;

using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.Game.Core.Assets;

namespace GalsaNia.UnityPlugins.Game.Sequence
{
	public class UnitySpeachAction : SpeachAction, IUnityAction
	{
		private AbstractGameApplication application;

		public void SetApplication(AbstractGameApplication application)
		{
			this.application = application;
		}

		protected override void Start()
		{
			bool mute = false;
			if (application.SceneManager.CurrentSceneSettings != null &&
				application.SceneManager.CurrentSceneSettings.MuteSpeech)
				mute = true;

			SpokenTextAsset text = Text.ReferencedAsset as SpokenTextAsset;

			// Text is shown when speech is muted, when forced, or by default when the configured
			// text language is not off. Manual placement uses X and Y; otherwise background
			// sequences show no text.
			if (		mute
					|| Show == ShowMode.ForceShow
					|| (Show == ShowMode.Default && !application.Config.Data.TextLang.Equals(Config.OFF_VALUE)))
			{
				if (this.ManualPalcement)
					application.InGameViewManager.SpokenTextView.ShowSpokenText(text, X, Y);
				else
				{
					if (!OwnerSequence.IsBackgroundSequence)
						application.InGameViewManager.SpokenTextView.ShowSpokenText(text);
				}
			}

			application.SoundManager.PlaySpokenText(text, Delay, OwnerSequence.IsBackgroundSequence, OnSoundActionComplete);

			string target;
			if (!string.IsNullOrEmpty(this.SpeachTarget))
				target = this.SpeachTarget;
			else
				target = text.Speaker.AssetId;
		}

		/// <summary>
		/// Done is set only here, so the action finishes when the sound manager reports back,
		/// whatever the result.
		/// </summary>
		private void OnSoundActionComplete(ApplicationActionResult result)
		{
			Done = true;
		}

		public override void Update(int milliseconds)
		{
		}

		public override void Skip()
		{
			if (!skipable)
				return;

			SpokenTextAsset text = Text.ReferencedAsset as SpokenTextAsset;
			application.SoundManager.CancelSpokenText(text);
		}

		public override void Abort()
		{
			base.Abort();

			SpokenTextAsset text = Text.ReferencedAsset as SpokenTextAsset;
			application.InGameViewManager.SpokenTextView.ClearSpokenText(text);
			application.SoundManager.CancelSpokenText(text);
		}

		protected override void Complete()
		{
			SpokenTextAsset text = Text.ReferencedAsset as SpokenTextAsset;
			application.InGameViewManager.SpokenTextView.ClearSpokenText(text);
		}
	}
}
