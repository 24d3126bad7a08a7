/*
 * Mutable integer grid coordinate with Euclidean distance, subtraction and conversion from the
 * floating-point Vector2d. As a class it is shared by reference, so changing X or Y through one
 * reference changes it for every holder.
 */
using System;

namespace Core
{
    public class Vector2
    {
        public int X;
        public int Y;

        public Vector2(int x, int y)
        {
            X = x;
            Y = y;
        }

        public Vector2()
        {
            X = 0;
            Y = 0;
        }

        public Vector2(Vector2d location)
        {
            // Adds 0.5 before the cast, which truncates, so 2.5 becomes 3 and 2.4 becomes 2.
            X = (int) (location.X + 0.5);
            Y = (int) (location.Y + 0.5);
        }

        public static double Distance(Vector2 one, Vector2 two)
        {
            return Math.Sqrt(Math.Pow(two.X - one.X, 2) + Math.Pow(two.Y - one.Y, 2));
        }

        public static double Distance(Vector2d one, Vector2 two)
        {
            return Math.Sqrt(Math.Pow(two.X - one.X, 2) + Math.Pow(two.Y - one.Y, 2));
        }

        public override string ToString()
        {
            return $"{X}:{Y}";
        }

        public static Vector2 operator -(Vector2 one, Vector2 two)
        {
            return new Vector2(one.X - two.X, one.Y - two.Y);
        }

        public static Vector2d operator -(Vector2 one, Vector2d two)
        {
            return new Vector2d(one.X - two.X, one.Y - two.Y);
        }
    }
}
