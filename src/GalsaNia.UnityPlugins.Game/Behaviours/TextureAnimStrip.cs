/*
 * Plays a vertical strip of atlas frames on the renderer's material. It steps CurrentFrame every
 * frameDuration seconds and wraps at FrameCount.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours {
	[AddComponentMenu("GalsaNia/FX/AnimStrip")]
	public class TextureAnimStrip : MonoBehaviour {
		public string texturePropertyName = "_MainTex";
		public int ReferenceSize = 2048;

		public Rect Frame;
		public int CurrentFrame = 0;
		public int FrameCount = 1;
		public float frameDuration = .1f;

		public float _timer = 0;

		private void Update() {
			if (renderer == null) return;
			_timer += Time.deltaTime;
			if (_timer > frameDuration) {
				CurrentFrame = (CurrentFrame + 1) % FrameCount;
				// Subtracting instead of resetting keeps the leftover time, but at most one frame
				// advances per Update, even after a long pause.
				_timer -= frameDuration;
			}

			SetFrame(CurrentFrame);
		}

		private void SetFrame(int CurrentFrame) {
			var TexWidth = ReferenceSize;
			var TexHeight = ReferenceSize;
			var Offset = Vector2.zero;
			Offset.x = Frame.x / TexWidth;
			// Frame i is the i-th cell below Frame.y, measured from the top of a square texture of
			// ReferenceSize.
			Offset.y = 1f - (Frame.y + (1 + CurrentFrame) * Frame.height) / TexHeight;

			renderer.material.SetTextureOffset(texturePropertyName, Offset);

			Vector2 Scale;
			Scale.x = Frame.width / TexWidth;
			Scale.y = Frame.height / TexHeight;
			renderer.material.SetTextureScale(texturePropertyName, Scale);
		}
	}
}
