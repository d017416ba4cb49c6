using UnityEngine;

namespace ZALVETIA.Essentials.Math
{
    public static class RandomHelper
    {
        /// <summary>
        /// A random point inside or on the circle of radius 1, uniformly spread over its area.
        /// </summary>
        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = Random.Range(0f, 2f * Mathf.PI);
                float radius = Mathf.Sqrt(Random.Range(0f, 1f));
                return new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius;
            }
        }
    }
}
