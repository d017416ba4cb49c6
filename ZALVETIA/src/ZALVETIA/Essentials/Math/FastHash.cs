/*
 * Hashes bytes by XOR-ing each into a running int and multiplying with wraparound, then scrambles
 * the bits with shifts; with no bytes, only the seed is scrambled.
 */
using System.Runtime.CompilerServices;

namespace ZALVETIA.Essentials.Math
{
    public static class FastHash
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int ComputeHash(params byte[] data)
        {
            var hash = unchecked((int)2166136261);

            for (var i = 0; i < data.Length; i++)
                hash = unchecked((hash ^ data[i]) * 16777619);

            hash += hash << 13;
            // On an int, >> sign-extends.
            hash ^= hash >> 7;
            hash += hash << 3;
            hash ^= hash >> 17;
            hash += hash << 5;

            return hash;
        }
    }
}
