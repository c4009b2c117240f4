// Stand-in for Pixelpracht.Geometry2D.Vector2D (Pixelpracht 2D geometry library): the members the game calls.
using System;

namespace Pixelpracht.Geometry2D
{
    public struct Vector2D
    {
        public double X;
        public double Y;

        public Vector2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double Length
        {
            get { return Math.Sqrt(X * X + Y * Y); }
        }
    }
}
