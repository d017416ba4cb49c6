/*
 * Remembers the last float array it was given and reports whether a new array differs, so callers
 * can skip work. The snapshot starts as all zeros, so a first call with all-zero values reports no
 * change.
 */
namespace TelroDex.SingleBrickMeshAndColorSetters
{
    public class MaterialHistory
    {
        private readonly float[] previousValues;

        public MaterialHistory(int valueCount)
        {
            previousValues = new float[valueCount];
        }

        /// <summary>
        /// Compares only the first valueCount entries, so values must be at least that long. With a
        /// count of 0 it never reports a change.
        /// </summary>
        public bool Update(float[] values)
        {
            if (IsEqual(values)) return false;

            Snapshot(values);

            return true;
        }

        private bool IsEqual(float[] values)
        {
            for (int index = 0; index < previousValues.Length; index++)
            {
                if (previousValues[index] != values[index])
                {
                    return false;
                }
            }

            return true;
        }

        private void Snapshot(float[] values)
        {
            for (int index = 0; index < previousValues.Length; index++)
            {
                previousValues[index] = values[index];
            }
        }
    }
}
