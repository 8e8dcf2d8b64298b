// Part of the stand-in for the Unity engine: UnityEngine.Random, backed by System.Random (made anew
// whenever the seed is set), holding only the members the game's files use.
namespace UnityEngine
{
    public static class Random
    {
        private static int s_seed = System.Environment.TickCount;
        private static System.Random s_random = new System.Random(s_seed);

        /// <summary>Setting it restarts the sequence, so the same seed gives the same draws.</summary>
        public static int seed
        {
            get { return s_seed; }
            set
            {
                s_seed = value;
                s_random = new System.Random(value);
            }
        }

        /// <summary>Random float from 0 to 1, both ends included.</summary>
        public static float value
        {
            get { return s_random.Next(16777217) / 16777216f; }
        }

        /// <summary>Random float from min to max, both ends included.</summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        /// <summary>
        /// Random int from min up to but excluding max; min when the two are equal. When max is
        /// below min the draw is from max+1 up to min.
        /// </summary>
        public static int Range(int min, int max)
        {
            if (min < max)
            {
                return s_random.Next(min, max);
            }
            if (min > max)
            {
                return min - s_random.Next(min - max);
            }
            return min;
        }
    }
}
