/*
 * Static helpers for rounding, converting angles, formatting times, reducing a vector to its
 * dominant axis, and clamping.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CaveIn
{
    class Utils
    {
        /// <summary>
        /// The cast truncates toward zero, so delta keeps the sign of f. Exact halves round toward
        /// zero: 2.5 gives 2, 2.6 gives 3, and -2.6 gives -3.
        /// </summary>
        public static int RoundFloat(float f)
        {
            int n = (int)f;
            float delta = f - n;
            if (delta > 0.5f)
                ++n;
            if (delta < -0.5f)
                --n;
            return n;
        }

        public static float RadiansToDegrees(float rads)
        {
            return (float)(rads * (180.0 / Math.PI));
        }

        public static float DegreesToRadians(float degs)
        {
            return (float)(degs * (Math.PI / 180.0));
        }

        /// <summary>
        /// For example, 125 gives 2'05" (whole minutes, then seconds padded to two digits).
        /// </summary>
        public static String BuildTimeString(int iSeconds)
        {
            int iMin = iSeconds / 60;
            int iSec = iSeconds % 60;
            return String.Format("{0:D}'{1:D2}\"", iMin, iSec);
        }

        /// <summary>
        /// Returns a unit axis carrying the sign of the larger of X and Z, with Y ignored. Ties go
        /// to Z, so (3, 0, -3) gives (0, 0, -1), and the zero vector gives (0, 0, 0).
        /// </summary>
        public static Vector3 LargestComponentXZ( Vector3 v )
        {
            if( Math.Abs(v.X) > Math.Abs(v.Z) )
                return new Vector3( Math.Sign(v.X), 0, 0 );
            return new Vector3( 0, 0, Math.Sign(v.Z) );
        }

        /// <summary>
        /// X wins only if it is strictly larger than both Z and Y, and Y must be strictly larger
        /// than Z. For example, (2, 5, -1) gives (0, 1, 0), and a tie between X and Z falls to the
        /// Y-or-Z branch.
        /// </summary>
        public static Vector3 LargestComponentXYZ( Vector3 v )
        {
            if( Math.Abs(v.X) > Math.Abs(v.Z) )
            {
                if( Math.Abs(v.X) > Math.Abs(v.Y) )
                    return new Vector3( Math.Sign(v.X), 0, 0 );
                return new Vector3( 0, Math.Sign(v.Y), 0 );
            } 
            else
            {
                if( Math.Abs(v.Y) > Math.Abs(v.Z) )
                    return new Vector3( 0, Math.Sign(v.Y), 0 );
                return new Vector3( 0, 0, Math.Sign(v.Z) );
            }
        }

        /// <summary>
        /// The min check runs last, so when min is greater than max the result is min.
        /// </summary>
        public static T Clamp<T>(T value, T min, T max) where T : IComparable<T>
        {
            T result = value;

            if (value.CompareTo(max) > 0)
                result = max;
            if (value.CompareTo(min) < 0)
                result = min;

            return result;
        }

    }
}
