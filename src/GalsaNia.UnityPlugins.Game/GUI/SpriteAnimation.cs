/*
 * Steps a GuiSprite through the frames of an ImageAtlas by setting SourceRegion to each frame's
 * rectangle. Update adds deltaTime × FramesPerSecond to a fraction, and when that reaches 1 it
 * moves one frame ahead, wraps at the atlas count and resets the fraction. Setting ImageAtlas or
 * CurrentFrame shows the chosen frame at once.
 */
using Pixelpracht.Geometry2D;
using GalsaNia.UnityPlugins.Game.Image;

namespace GalsaNia.UnityPlugins.Game.GUI
{
    public class SpriteAnimation : GuiSprite
    {
        #region properties

        public ImageAtlas ImageAtlas
        {
            get { return _imageAtlas; }
            set
            {
                _imageAtlas = value;
                // The atlas texture is taken over before the current frame's rectangle is looked
                // up in the new atlas.
                TextureAtlas = _imageAtlas.Atlas;
                UpdateFrame(_frame);
            }
        }

        public int FramesPerSecond { get; set; }

        public int CurrentFrame
        {
            get { return _frame; }
            set
            {
                _frame = value;
                // Setting the frame resets the fraction, so the chosen frame is shown for a full
                // interval.
                _dframe = 0;
                UpdateFrame(value);
            }
        }

        #endregion

        private ImageAtlas _imageAtlas = null;

        // gibt an, on die Animation zum nächsten Bild wechseln soll, bei > 1
        private float _dframe = 0;

        private int _frame = 0;

        public SpriteAnimation(string name)
            : base(name)
        {
            FramesPerSecond = 1;
        }

        public override void Update(float deltaTime)
        {
            base.Update(deltaTime);
            if (!Visible) return;
            if (_imageAtlas != null)
            {
                // At 10 fps and 0.05 s per update, the fraction grows by 0.5, so the frame changes
                // every second update. Because the fraction is reset to 0 rather than reduced, at
                // most one frame advances per update.
                _dframe += deltaTime * FramesPerSecond;
                if (_dframe >= 1)
                {
                    _frame++;
                    // With 4 frames, frame 3 goes to 4 and wraps to 0.
                    _frame %= _imageAtlas.Count;
                    _dframe = 0;
                    UpdateFrame(_frame);
                }
            }
        }

        private void UpdateFrame(int frame)
        {
            SourceRegion = _imageAtlas.GetSourceRect(frame);
        }
    }
}
