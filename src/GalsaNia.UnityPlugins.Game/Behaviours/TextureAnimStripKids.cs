/*
 * Plays an atlas animation as a list of frame ranges. CurrentFrame counts up to the current
 * range's Stop, then jumps to the next range's Start, looping over Movie. Frames are laid out in
 * rows across a square texture of ReferenceSize, and each frame sets the material's texture offset
 * and scale.
 */
using System.Collections.Generic;

using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours {
	/// <summary>
	/// The range includes both ends: with Start 0 and Stop 10, frames 0 through 10 are each shown.
	/// </summary>
	[System.Serializable]
	public class FrameSeq {
		public int Start = 0;
		public int Stop = 10;
	}

	[AddComponentMenu("GalsaNia/FX/AnimStripKids")]
	public class TextureAnimStripKids : MonoBehaviour {
		public string texturePropertyName = "_MainTex";
		public int ReferenceSize = 2048;

		public Rect Frame;
		public int CurrentFrame = 0;
		public float frameDuration = .1f;

		public List<FrameSeq> Movie;
		public int FrameSeqIndex;

		public float _timer = 0;
		private void Update() {
			if (renderer == null) return;
			_timer += Time.deltaTime;
			if (_timer > frameDuration) {
				ProgressFrame();
				_timer -= frameDuration;
			}

			SetFrame(CurrentFrame);
		}

		private void ProgressFrame() {
			var S = Movie[FrameSeqIndex];
			if (++CurrentFrame > S.Stop) {
				// The modulo returns to the first range after the last one.
				FrameSeqIndex = (FrameSeqIndex + 1) % Movie.Count;
				S = Movie[FrameSeqIndex];
				CurrentFrame = S.Start;
			}
		}
		private void SetFrame(int CurrentFrame) {
			var TexWidth = ReferenceSize;
			var TexHeight = ReferenceSize;
			var FramesPerLine = (int)(ReferenceSize / Frame.width);

			// For example, a Frame.width of 256 gives 8 frames per line, so frame 10 is column 2
			// of row 1.
			var FrameX = CurrentFrame % FramesPerLine;
			var FrameY = CurrentFrame / FramesPerLine;

			var Offset = Vector2.zero;
			Offset.x = (Frame.x + FrameX * Frame.width) / TexWidth;
			Offset.y = 1f - (Frame.y + (1 + FrameY) * Frame.height) / TexHeight;

			renderer.material.SetTextureOffset(texturePropertyName, Offset);

			Vector2 Scale;
			Scale.x = Frame.width / TexWidth;
			Scale.y = Frame.height / TexHeight;
			renderer.material.SetTextureScale(texturePropertyName, Scale);
		}
	}
}
