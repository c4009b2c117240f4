/*
 * Gives each instance a different frame of a texture atlas, picked at random from a static pool
 * that all instances share. The first Awake fills the pool with 0 to FrameCount-1. Each Awake
 * removes its pick, and OnDestroy puts it back. Update keeps applying the frame's offset and scale
 * to the material.
 */
using System.Collections.Generic;

using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours {
	[AddComponentMenu("GalsaNia/FX/RandomBackerFrames")]
	public class RandomBackerFrames : MonoBehaviour {

		public static List<int> OpenFrames = null;

		public string texturePropertyName = "_MainTex";
		public int ReferenceSize = 2048;

		public Rect Frame;
		public int FrameCount;
		public int CurrentFrame;

		private void Awake() {
			if (OpenFrames == null) {
				OpenFrames = new List<int>(FrameCount);
				for (var i = 0; i < FrameCount; ++i) OpenFrames.Add(i);
			}

			// The integer overload of Random.Range excludes the maximum, so the pick is always a
			// valid index while the pool is not empty.
			int frame = Random.Range(0, OpenFrames.Count);
			CurrentFrame = OpenFrames[frame];
			OpenFrames.RemoveAt(frame);

			SetFrame(CurrentFrame);
		}

		void OnDestroy() {
			if (OpenFrames != null) OpenFrames.Add(CurrentFrame);
		}

		private void Update() {
			if (renderer == null) return;
			SetFrame(CurrentFrame);
		}

		private void SetFrame(int CurrentFrame) {
			var TexWidth = ReferenceSize;
			var TexHeight = ReferenceSize;
			var FramesPerLine = (int)(ReferenceSize / Frame.width);

			// For example, a Frame.width of 512 on a 2048 reference gives 4 frames per line, so
			// frame 6 sits at column 2 of row 1.
			var FrameX = CurrentFrame % FramesPerLine;
			var FrameY = CurrentFrame / FramesPerLine;

			var Offset = Vector2.zero;
			Offset.x = (Frame.x + FrameX * Frame.width) / TexWidth;
			// Rows count downward from Frame.y, but UV offsets start at the bottom, hence 1 minus
			// the row's lower edge.
			Offset.y = 1f - (Frame.y + (1 + FrameY) * Frame.height) / TexHeight;

			renderer.material.SetTextureOffset(texturePropertyName, Offset);

			Vector2 Scale;
			Scale.x = Frame.width / TexWidth;
			Scale.y = Frame.height / TexHeight;
			renderer.material.SetTextureScale(texturePropertyName, Scale);
		}
	}
}
