/*
 * Parses an SRT stream into timed text entries and shows the entry that covers the current time in
 * a single gui label. Load replaces the list, and SetTime or AddTime select the entry. Show
 * changes the label only when the selection changes and creates it on first use; Unload hides and
 * destroys it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.GUI;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Media
{
	/// <summary>
	/// Shows the subtitles of a video at the video's time. The subtitle file holds SRT blocks:
	/// an index line, "hh:mm:ss,fff --> hh:mm:ss,fff", the text lines and a blank line.
	/// </summary>
	public class SubtitlePlayer
	{
		class Subtitle
		{
			public float Start;
			public float End;
			public string Text;
		}

		List<Subtitle> _subtitles = new List<Subtitle>();
		Subtitle _current = null;
		float _time = 0f;
		Label _label = null;

		public void Load(StreamReader reader)
		{
			// Clears the previous subtitles and label first, so a reload starts fresh.
			Unload();

			Subtitle subtitle = null;
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				line = line.Trim();
				// Any line with an arrow opens a new entry; index lines arrive while no entry is
				// open and are skipped.
				int arrow = line.IndexOf("-->");
				if (arrow >= 0)
				{
					subtitle = new Subtitle();
					// "00:00:01,500 --> 00:00:04,000" gives Start 1.5 and End 4.
					subtitle.Start = ParseTime(line.Substring(0, arrow));
					subtitle.End = ParseTime(line.Substring(arrow + 3));
					subtitle.Text = string.Empty;
					_subtitles.Add(subtitle);
				}
				else if (line.Length == 0)
					subtitle = null;
				else if (subtitle != null)
					subtitle.Text = subtitle.Text.Length == 0 ? line : subtitle.Text + "\n" + line;
			}
		}

		public void Unload()
		{
			Show(null);
			_subtitles.Clear();
			_time = 0f;

			if (_label != null)
			{
				AbstractGameApplication.Instance.GuiElementFactory.Destroy(_label);
				_label = null;
			}
		}

		public void SetTime(float time)
		{
			_time = time;
			// Picks the first entry in file order whose range [Start, End) holds the time; if
			// there is none, the label is hidden.
			Show(_subtitles.Find(s => s.Start <= _time && _time < s.End));
		}

		public void AddTime(float deltaTime)
		{
			SetTime(_time + deltaTime);
		}

		private void Show(Subtitle subtitle)
		{
			// Returning here keeps the label from being rewritten every frame while one subtitle
			// stays on screen.
			if (subtitle == _current)
				return;
			_current = subtitle;

			if (subtitle == null)
			{
				if (_label != null)
					_label.Visible = false;
				return;
			}

			if (_label == null)
			{
				AbstractGameApplication application = AbstractGameApplication.Instance;
				_label = application.GuiElementFactory.Create<Label>("Video/Subtitle", application.GuiSystem.SafeFrame);
				_label.ChunkProvider = application.GuiElementFactory.CreateChunkProviderForLabel(_label);
				_label.HAnchor = Container.HorizontalAlignment.Center;
				_label.HOrigin = Container.HorizontalAlignment.Center;
				_label.VAnchor = Container.VerticalAlignment.Bottom;
				_label.VOrigin = Container.VerticalAlignment.Bottom;
				_label.WordWrapMode = GlyphMesh.WrapMode.Block;
				// Wraps at 80% of the safe frame width as measured when the label is created.
				_label.WordWrapWidth = Mathf.RoundToInt(application.GuiSystem.SafeFrame.ScreenRect.width * 0.8f);
				_label.Color = Color.white;
				_label.ZDepth = GuiSystem.LayerToZDepth(GuiSystem.Layer.Text);
				_label.Pickable = false;
				_label.Substantial = false;
			}

			_label.Text = subtitle.Text;
			_label.Visible = true;
			Debug.Log("Subtitle: " + subtitle.Text);
		}

		private static float ParseTime(string time)
		{
			// TimeSpan expects a dot before the fraction, so "00:00:01,500" becomes
			// "00:00:01.500". A malformed time throws out of Load, and the entries parsed so far
			// are kept.
			return (float)TimeSpan.Parse(time.Trim().Replace(',', '.'), CultureInfo.InvariantCulture).TotalSeconds;
		}
	}
}
