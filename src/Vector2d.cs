/*
 * Floating-point counterpart of Vector2. Its Distance overloads convert any integer Vector2
 * argument to Vector2d and apply the same Euclidean formula, so mixed pairs give the same result
 * as two Vector2d values.
 */
using System;

namespace Core
{
    public class Vector2d
    {
        public double X;
        public double Y;

        public Vector2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// The copy is exact, since every int fits in a double.
        /// </summary>
        public Vector2d(Vector2 location)
        {
            X = location.X;
            Y = location.Y;
        }

        public Vector2d()
        {
            X = 0;
            Y = 0;
        }

        public static double Distance(Vector2d one, Vector2d two)
        {
            return Math.Sqrt(Math.Pow(two.X - one.X, 2) + Math.Pow(two.Y - one.Y, 2));
        }

        public static double Distance(Vector2 one, Vector2 two)
        {
            return Distance(new Vector2d(one), new Vector2d(two));
        }

        public static double Distance(Vector2 one, Vector2d location)
        {
            return Distance(new Vector2d(one), location);
        }

        public override string ToString()
        {
            return $"{X}:{Y}";
        }
    }
}
