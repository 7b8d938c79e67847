// Stand-in for Unity's Random: one shared generator; Range includes max.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_random = new System.Random();

        /// <summary>
        /// NextDouble stays below 1, so this never returns 1, unlike Unity's value, whose range
        /// includes 1.
        /// </summary>
        public static float value { get { return (float)s_random.NextDouble(); } }

        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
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
    }
}
