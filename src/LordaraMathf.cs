/*
 * Float helpers the game logic shares.
 */
using System;

namespace DraviBex.SharedLogicBase
{
    public static class LordaraMathf
    {
        public static float Clamp(float value, float min, float max)
        {
            return Math.Clamp(value, min, max);
        }

        public static float Clamp01(float value)
        {
            return Math.Clamp(value, 0f, 1f);
        }

        public static float Abs(float value)
        {
            return Math.Abs(value);
        }

        /// <summary>
        /// Rounds to the nearest whole number: 0.5 × 75 = 37.5 gives 38.
        /// </summary>
        public static int RoundToInt(float value)
        {
            return (int)Math.Round(value);
        }
    }
}
