// Stand-in for Pixelpracht.Geometry2D.Rectangle2D (Pixelpracht 2D geometry library): the members the game calls.
namespace Pixelpracht.Geometry2D
{
    public struct Rectangle2D
    {
        public double X;
        public double Y;
        public double Width;
        public double Height;

        public Rectangle2D(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }
}
