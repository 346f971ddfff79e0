// Stand-in for UnityEngine.Random (Unity engine): seeded pseudo-random numbers (GAME_SEED env, else a fixed seed) over System.Random.
using System;

namespace UnityEngine
{
    public static class Random
    {
        const int DefaultSeed = 12345;

        static System.Random s_Random;
        static int s_Seed;

        /// <summary>
        /// The seed comes from GAME_SEED, or else the fixed 12345, so runs without the variable
        /// repeat the same numbers; Unity instead starts each run from a varying seed.
        /// </summary>
        static Random()
        {
            InitState(SeedFromEnvironment());
        }

        internal static int SeedFromEnvironment()
        {
            string env = Environment.GetEnvironmentVariable("GAME_SEED");
            if (string.IsNullOrEmpty(env)) return DefaultSeed;
            int parsed;
            if (int.TryParse(env.Trim(), out parsed)) return parsed;
            int hash = 17;
            foreach (char c in env) hash = unchecked(hash * 31 + c);
            return hash;
        }

        public static void InitState(int seed)
        {
            s_Seed = seed;
            // Numbers come from System.Random, so a given seed gives a different sequence than
            // Unity's own generator would.
            s_Random = new System.Random(seed);
        }

        [Obsolete("Deprecated. Use InitState() function or Random.state property instead.")]
        public static int seed
        {
            get { return s_Seed; }
            set { InitState(value); }
        }

        // Uniform in [0, 1], both ends inclusive as in Unity.
        public static float value
        {
            get { return s_Random.Next(0, 0x1000001) / (float)0x1000000; }
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive < maxExclusive)
                return (int)(minInclusive + (long)(s_Random.NextDouble() * ((long)maxExclusive - minInclusive)));
            return (int)(minInclusive - (long)(s_Random.NextDouble() * ((long)minInclusive - maxExclusive)));
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = s_Random.NextDouble() * 2.0 * Math.PI;
                double radius = Math.Sqrt(s_Random.NextDouble());
                return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                double z = s_Random.NextDouble() * 2.0 - 1.0;
                double angle = s_Random.NextDouble() * 2.0 * Math.PI;
                double r = Math.Sqrt(1.0 - z * z);
                return new Vector3((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)), (float)z);
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 dir = onUnitSphere;
                return dir * (float)Math.Pow(s_Random.NextDouble(), 1.0 / 3.0);
            }
        }

        public static Quaternion rotation
        {
            get
            {
                double u1 = s_Random.NextDouble(), u2 = s_Random.NextDouble(), u3 = s_Random.NextDouble();
                double a = Math.Sqrt(1.0 - u1), b = Math.Sqrt(u1);
                return new Quaternion((float)(a * Math.Sin(2 * Math.PI * u2)), (float)(a * Math.Cos(2 * Math.PI * u2)),
                    (float)(b * Math.Sin(2 * Math.PI * u3)), (float)(b * Math.Cos(2 * Math.PI * u3)));
            }
        }

        public static Quaternion rotationUniform { get { return rotation; } }
    }
}
