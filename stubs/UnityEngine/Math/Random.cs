// Stand-in for UnityEngine.Random (Unity engine): seeded xorshift generator, deterministic; fixed seed on StandIn.Engine.Reset.
namespace UnityEngine
{
    public static class Random
    {
        const int DefaultSeed = 0;
        static uint s0, s1, s2, s3;

        static Random()
        {
            // Unity seeds its generator from a varying value at startup, so sequences differ
            // between runs; here every run and every reset starts from seed 0.
            InitState(DefaultSeed);
            StandIn.Engine.Resetting += () => InitState(DefaultSeed);
        }

        public static void InitState(int seed)
        {
            uint v = (uint)seed;
            s0 = v = 1812433253u * (v ^ (v >> 30)) + 1;
            s1 = v = 1812433253u * (v ^ (v >> 30)) + 2;
            s2 = v = 1812433253u * (v ^ (v >> 30)) + 3;
            s3 = 1812433253u * (v ^ (v >> 30)) + 4;
        }

        static uint Next()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            return s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
        }

        // inclusive 0..1
        public static float value => (Next() & 0x7FFFFF) / (float)0x7FFFFF;

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive < maxExclusive) return (int)(minInclusive + Next() % (uint)(maxExclusive - minInclusive));
            return (int)(minInclusive - Next() % (uint)(minInclusive - maxExclusive));
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }
    }
}
