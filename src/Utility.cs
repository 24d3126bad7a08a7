using System;

namespace Core
{
    public static class Utility
    {
        /// <summary>
        /// Null variable gives false rather than throwing.
        /// </summary>
        public static bool HasFlag(this Enum variable, Enum value)
        {
            if (variable == null)
                return false;

            if (value == null)
                throw new ArgumentNullException("value");

            // Not as good as the .NET 4 version of this function, but should be good enough
            if (!Enum.IsDefined(variable.GetType(), value))
            {
                // IsDefined only accepts single named values of the same enum type, so a combined
                // flag value or a value from another enum both land here.
                throw new ArgumentException(string.Format(
                    "Enumeration type mismatch.  The flag is of type '{0}', was expecting '{1}'.",
                    value.GetType(), variable.GetType()));
            }

            // True only when every bit of value is set, so a zero value is always true.
            ulong num = Convert.ToUInt64(value);
            return ((Convert.ToUInt64(variable) & num) == num);
        }

        /// <summary>
        /// Population count: each step sums bits in wider groups (pairs, nibbles), and the multiply
        /// gathers the byte sums into the top byte. For example, Left|Up gives 2.
        /// </summary>
        public static uint Count(this Direction direction)
        {
            var v = (uint) direction; // count bits set using Hamming weight
            v = v - ((v >> 1) & 0x55555555); // using uint constants
            v = (v & 0x33333333) + ((v >> 2) & 0x33333333);
            var c = (((v + (v >> 4)) & 0xF0F0F0F) * 0x1010101) >> 24;
            return c;
        }

        /// <summary>
        /// True only for exactly two set bits that form an opposing pair, such as a straight
        /// corridor.
        /// </summary>
        public static bool Opposites(this Direction direction)
        {
            if (Count(direction) == 2)
                // Take a look at https://codereview.stackexchange.com/a/57298 for improvements/understanding
                if ((HasFlag(direction, Direction.Left) && HasFlag(direction, Direction.Right)) ||
                    (HasFlag(direction, Direction.Up) && HasFlag(direction, Direction.Down)))
                    return true;

            return false;
        }
    }
}
