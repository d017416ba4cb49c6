namespace ZALVETIA.Essentials.Math
{
    /// <summary>
    /// Adler-32 (RFC 1950): two sums modulo 65521, b in the high and a in the low 16 bits. A seed
    /// continues an earlier checksum; a fresh checksum starts at 1.
    /// </summary>
    public static class Adler32
    {
        private const uint Modulus = 65521;

        public static uint ComputeChecksum(byte[] data)
        {
            return ComputeChecksum(data, 1);
        }

        public static uint ComputeChecksum(byte[] data, uint seed)
        {
            uint a = seed & 0xFFFF;
            uint b = seed >> 16;
            for (int i = 0; i < data.Length; i++)
            {
                a = (a + data[i]) % Modulus;
                b = (b + a) % Modulus;
            }
            return (b << 16) | a;
        }
    }
}
