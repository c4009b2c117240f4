using System.Collections.Generic;
using System.Linq;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.Audio;
using GalsaNia.UnityPlugins.Game.Behaviours.Audio;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;
using Xunit;

namespace Tests.App
{
	/// <summary>Music, speech and video as the program joins them.</summary>
	[Collection("App")]
	public class SoundTests
	{
		readonly GameApp app;

		public SoundTests(GameApp app) { this.app = app; }

		/// <summary>
		/// Looked up on each use.
		/// </summary>
		AudioSource Music { get { return app.Application.GeneratedGameObject.transform.Find("music_source").GetComponent<AudioSource>(); } }

		ActionSequencePlayer Sequences { get { return app.Application.GameContext.SequencePlayer; } }

		void Play(string sequence)
		{
			Sequences.PlaySequence((ActionSequence)PoolManager.Instance.GetAssetById(sequence), ActionSequencePlayer.MAIN_CHANNEL);
		}

		[Fact]
		public void MusicFollowsTheApplicationState()
		{
			app.MainMenu();
			// Music is checked only after sixty frames, once it has had time to change.
			app.Frames(60);
			Assert.Equal("main_theme", Playing());

			// the hall's music request; the in-game menu plays the menu's music, and the hall's comes back after it
			List<GameObject> hall = NewGameInTheHall();
			try {
				app.Frames(60);
				Assert.Equal("hall", Playing());
				app.Key(KeyCode.Escape);
				app.Until(() => app.Application.ApplicationState == ApplicationState.IngameMenu, "the in-game menu");
				app.Frames(60);
				Assert.Equal("main_theme", Playing());
				app.Key(KeyCode.Escape);
				app.Until(() => app.Application.ApplicationState == ApplicationState.Ingame, "the chapter again");
				app.Frames(60);
				Assert.Equal("hall", Playing());
			}
			finally {
				// The placed objects go even when an assert fails, so later tests do not meet
				// them.
				Leave(hall);
			}
			app.Frames(60);
			Assert.Equal("main_theme", Playing());
		}

		[Fact]
		public void WithoutSceneMusicTheMenuMusicStopsInTheChapter()
		{
			app.NewGame();
			app.Frames(60);
			// Nothing requests music in this chapter, so nothing plays.
			Assert.Null(Playing());
		}

		string Playing()
		{
			return Music.isPlaying ? Music.clip.name : null;
		}

		/// <summary>
		/// A new game in the hall with what its level would hold for sound: the speakers (an identified object with a focus
		/// target), its event sounds, its music request and its ambient sound set.
		/// </summary>
		List<GameObject> NewGameInTheHall()
		{
			List<GameObject> placed = new List<GameObject>();
			// The order matters: hall[0] and hall[1] are the speakers (guard, then hero), then
			// sfx, music request and ambient set at hall[4].
			foreach (string id in new[] { "characters_e01c01_guard", "characters_hero" }) {
				GameObject speaker = new GameObject(id);
				SceneObjectIdentifier identifier = speaker.AddComponent<SceneObjectIdentifier>();
				identifier.AssetId = id;
				identifier.PositionIds = new List<string> { "positions_e01c01_table" };
				new GameObject("focus") { tag = "FocusTarget" }.transform.parent = speaker.transform;
				// Without this, the new game's scene load would destroy the objects before the
				// chapter finds them.
				Object.DontDestroyOnLoad(speaker);
				placed.Add(speaker);
			}
			GameObject sfx = new GameObject("sfx");
			sfx.AddComponent<SfxCollection>().SfxClips = new[] { new SfxCollection.Sfx { Name = "menu_book", Clip = Resources.Load<AudioClip>("Sfx/menu_book") } };
			Object.DontDestroyOnLoad(sfx);
			placed.Add(sfx);
			GameObject music = new GameObject("music");
			MusicRequest request = music.AddComponent<MusicRequest>();
			request.musicId = "hall";
			request.playMode = MusicItem.MusicPlayMode.Loop;
			Object.DontDestroyOnLoad(music);
			placed.Add(music);
			GameObject ambience = new GameObject("ambience");
			ambience.AddComponent<AudioSource>();
			AudioSet set = ambience.AddComponent<AudioSet>();
			set.items.Add(new AudioSet.AudioSetItem { clip = Resources.Load<AudioClip>("Sfx/menu_book") });
			set.randomVolume = new MinMaxEnabled(); // as Unity's serializer fills them
			set.replayBreak = new MinMaxEnabled();
			Object.DontDestroyOnLoad(ambience);
			placed.Add(ambience);
			// The new game starts only once everything is placed, so the chapter finds them when
			// it is entered.
			app.NewGame();
			return placed;
		}

		/// <summary>Takes the placed objects away and leaves the chapter, so no scene object or speaker refers to them.</summary>
		void Leave(List<GameObject> placed)
		{
			placed.ForEach(Object.Destroy);
			app.MainMenu();
		}

		[Fact]
		public void ASpeechLinePlaysAndItsCallbackFiresWhenItEnds()
		{
			List<GameObject> hall = NewGameInTheHall();
			try {
				Play("sequences_e01c01_hello");
				List<string> heard = new List<string>();
				int frames = 0;
				for (; frames < 150 && Sequences.IsActive; frames++) {
					foreach (GameObject speaker in hall.Take(2))
						foreach (AudioSource source in speaker.GetComponentsInChildren<AudioSource>())
							if (source.isPlaying && !heard.Contains(speaker.name + ":" + source.clip.name)) {
								heard.Add(speaker.name + ":" + source.clip.name);
								Assert.Equal(app.Application.Config.Data.SpeachVolume, source.volume);
							}
					app.Frames(1);
				}
				// each line waits its half-second delay, speaks its one-second clip, and its action ends with the clip
				Assert.Equal(new[] { "characters_e01c01_guard:1", "characters_hero:2" }, heard);
				// Two lines of half a second's delay and a second's clip each, about ninety to a
				// hundred frames.
				Assert.InRange(frames, 90, 100);
			}
			finally {
				Leave(hall);
			}
		}

		[Fact]
		public void SequencesPlayMusicAndEventSoundsAndPitchTheMusicDown()
		{
			List<GameObject> hall = NewGameInTheHall();
			try {
				Play("sequences_e01c01_sounds");
				bool musicPlayed = false, pitchedDown = false, soundAtTheGuard = false;
				for (int frames = 0; frames < 150 && Sequences.IsActive; frames++) {
					musicPlayed |= Music.isPlaying && Music.clip.name == "main_theme";
					// The music counts as pitched down below half its pitch.
					pitchedDown |= Music.isPlaying && Music.pitch < 0.5f;
					soundAtTheGuard |= hall[0].GetComponentsInChildren<AudioSource>().Any(s => s.isPlaying && s.clip.name == "menu_book");
					app.Frames(1);
				}
				// Two frames after the sequence ends, the music it started must have stopped.
				app.Frames(2);
				Assert.True(musicPlayed && soundAtTheGuard && pitchedDown);
				Assert.False(Music.isPlaying);
			}
			finally {
				Leave(hall);
			}
		}

		[Fact]
		public void TheScenesSoundSetPlaysOnAtTheEffectVolume()
		{
			List<GameObject> hall = NewGameInTheHall();
			try {
				AudioSource ambience = hall[4].GetComponent<AudioSource>();
				app.Frames(90); // the scene's sounds fade in as it is entered
				int played = 0;
				for (int i = 0; i < 30; i++) {
					if (ambience.isPlaying) {
						played++;
						// Compared to three decimal places.
						Assert.Equal(app.Application.Config.Data.EffectVolume, ambience.volume, 3);
					}
					app.Frames(1);
				}
				// the set's clip is an eighth of a second long, and the set plays it again and again
				Assert.InRange(played, 20, 30);
			}
			finally {
				Leave(hall);
			}
		}

		[Fact]
		public void SpeechPausesInTheInGameMenuAndGoesOnAfterIt()
		{
			List<GameObject> hall = NewGameInTheHall();
			try {
				Play("sequences_e01c01_hello");
				app.Until(() => hall[0].GetComponentInChildren<AudioSource>() != null && hall[0].GetComponentInChildren<AudioSource>().isPlaying, "the guard's line");
				AudioSource guard = hall[0].GetComponentInChildren<AudioSource>();
				app.Key(KeyCode.Escape);
				app.Until(() => app.Application.ApplicationState == ApplicationState.IngameMenu, "the in-game menu");
				// The line's time is taken once the menu is open and must not move while it stays
				// open.
				float at = guard.time;
				app.Frames(60);
				Assert.False(guard.isPlaying);
				Assert.Equal(at, guard.time);
				Assert.True(Sequences.IsActive, "the dialog waits");

				// back in the chapter, once the book has zoomed out, the line goes on where it stopped
				app.Key(KeyCode.Escape);
				app.Until(() => guard.isPlaying, "the guard's line again");
				// The line goes on within a tenth of a second of where it stopped.
				Assert.InRange(guard.time, at, at + 0.1f);
				app.Until(() => !Sequences.IsActive, "the end of the dialog");
			}
			finally {
				Leave(hall);
			}
		}

		[Fact]
		public void AVideoActionWaitsForTheVideosLengthAndShowsItsSubtitlesInOrder()
		{
			if (app.Application.ApplicationState != ApplicationState.Ingame || app.Application.GetCurrentChapterName() != "e01c01")
				app.NewGame();
			Play("sequences_e01c01_intro");
			List<string> shown = new List<string>();
			int frames = 0;
			for (; frames < 300 && Sequences.IsActive; frames++) {
				Label subtitle = Subtitle();
				// Each subtitle is recorded once, in the order it first shows.
				if (subtitle != null && !shown.Contains(subtitle.Text))
					shown.Add(subtitle.Text);
				app.Frames(1);
			}
			// the intro's sound is four seconds long; its three subtitles follow one another, and none is left shown
			Assert.InRange(frames, 120, 126);
			Assert.Equal(new[] { "Long ago, a door was locked.", "Only one key would open it.", "This is its story." }, shown);
			// Once the sequence is over, no subtitle is left.
			Assert.Null(Subtitle());
		}

		Label Subtitle()
		{
			// Only a visible label counts, so a hidden subtitle gives null.
			return app.Application.GuiSystem.SafeFrame.Children.OfType<Label>().FirstOrDefault(l => l.Name == "Video/Subtitle" && l.Visible);
		}
	}
}
