// Stand-in for Pixelpracht.Drawing.Color (Pixelpracht drawing library): the members the game calls.
namespace Pixelpracht.Drawing
{
    public struct Color
    {
        public double Red;
        public double Green;
        public double Blue;
        public double Alpha;

        public Color(double red, double green, double blue, double alpha)
        {
            Red = red;
            Green = green;
            Blue = blue;
            Alpha = alpha;
        }

        public uint RGBA
        {
            get { return (Byte(Red) << 24) | (Byte(Green) << 16) | (Byte(Blue) << 8) | Byte(Alpha); }
            set
            {
                Red = (value >> 24 & 0xFF) / 255.0;
                Green = (value >> 16 & 0xFF) / 255.0;
                Blue = (value >> 8 & 0xFF) / 255.0;
                Alpha = (value & 0xFF) / 255.0;
            }
        }

        private static uint Byte(double channel)
        {
            return (uint)System.Math.Round(System.Math.Max(0.0, System.Math.Min(1.0, channel)) * 255.0);
        }
    }
}
