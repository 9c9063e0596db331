// Stand-in for the engine's UnityEngine.Random.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random _random = new System.Random();

        public static void InitState(int seed)
        {
            _random = new System.Random(seed);
        }

        /// <summary>
        /// This stub never returns max because NextDouble stays below 1, unlike Unity, whose float
        /// Range includes max; the value property likewise never returns 1.
        /// </summary>
        public static float Range(float min, float max)
        {
            return min + (float)_random.NextDouble() * (max - min);
        }

        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            return _random.Next(min, max);
        }

        public static float RandomRange(float min, float max)
        {
            return Range(min, max);
        }

        public static float value
        {
            get { return (float)_random.NextDouble(); }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v;
                do
                {
                    v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                }
                while (v.sqrMagnitude > 1f);
                return v;
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                Vector2 v;
                do
                {
                    v = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                }
                while (v.sqrMagnitude > 1f);
                return v;
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                Vector3 v;
                do
                {
                    v = insideUnitSphere;
                }
                while (v.sqrMagnitude < 1e-6f);
                return v.normalized;
            }
        }
    }
}
