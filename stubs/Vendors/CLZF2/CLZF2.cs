// Stand-in for CLZF2, the C# port of the LZF compressor that Unity projects copy in. Written from the LZF
// format description (liblzf): the data is a sequence of chunks, each starting with a control byte.
//   000LLLLL                      a literal run: the next L+1 bytes (1-32) are copied as they are;
//   LLLooooo [LLLLLLLL] oooooooo  a back reference: copy len+2 bytes starting offset+1 bytes back in
//                                 the output, where len is LLL (1-6) or, for LLL = 7, 7 plus the extra
//                                 byte, and offset is the 5 high bits from the control byte and 8 low bits.
// Back references may overlap the bytes they produce. The compressor finds matches of 3 or more bytes
// with a hash table of the last position of each 3-byte sequence.
using System;
using System.IO;

public static class CLZF2
{
    private const int HashLog = 14;
    private const int MaxLiteral = 32;
    private const int MaxOffset = 1 << 13;
    private const int MaxMatch = 7 + 255 + 2;

    public static byte[] Compress(byte[] inputBytes)
    {
        var output = new Buffer(inputBytes.Length + inputBytes.Length / MaxLiteral + 1);
        var table = new int[1 << HashLog];
        for (int i = 0; i < table.Length; i++)
        {
            table[i] = -1;
        }

        int position = 0;
        int literalStart = 0;
        while (position + 2 < inputBytes.Length)
        {
            int hash = Hash(inputBytes, position);
            int candidate = table[hash];
            table[hash] = position;
            int offset = position - candidate - 1;
            if (candidate >= 0 && offset < MaxOffset
                && inputBytes[candidate] == inputBytes[position]
                && inputBytes[candidate + 1] == inputBytes[position + 1]
                && inputBytes[candidate + 2] == inputBytes[position + 2])
            {
                WriteLiterals(inputBytes, literalStart, position, output);

                int length = 3;
                int maxLength = Math.Min(MaxMatch, inputBytes.Length - position);
                while (length < maxLength && inputBytes[candidate + length] == inputBytes[position + length])
                {
                    length++;
                }

                int lengthCode = length - 2;
                if (lengthCode < 7)
                {
                    output.Add((byte)((lengthCode << 5) | (offset >> 8)));
                }
                else
                {
                    output.Add((byte)((7 << 5) | (offset >> 8)));
                    output.Add((byte)(lengthCode - 7));
                }
                output.Add((byte)offset);

                // The positions inside the match become candidates for later matches.
                for (int i = position + 1; i < position + length && i + 2 < inputBytes.Length; i++)
                {
                    table[Hash(inputBytes, i)] = i;
                }
                position += length;
                literalStart = position;
            }
            else
            {
                position++;
            }
        }
        WriteLiterals(inputBytes, literalStart, inputBytes.Length, output);
        return output.ToArray();
    }

    /// <summary>
    /// Throws InvalidDataException for data that is not LZF (a chunk running past the end, or a
    /// reference before the start of the output).
    /// </summary>
    public static byte[] Decompress(byte[] inputBytes)
    {
        var output = new Buffer(inputBytes.Length * 2 + 16);
        int position = 0;
        while (position < inputBytes.Length)
        {
            int control = inputBytes[position++];
            if (control < MaxLiteral)
            {
                int count = control + 1;
                if (position + count > inputBytes.Length)
                {
                    throw new InvalidDataException("LZF literal run past the end of the data");
                }
                output.Add(inputBytes, position, count);
                position += count;
            }
            else
            {
                int length = control >> 5;
                if (length == 7)
                {
                    if (position >= inputBytes.Length)
                    {
                        throw new InvalidDataException("LZF back reference past the end of the data");
                    }
                    length += inputBytes[position++];
                }
                length += 2;
                if (position >= inputBytes.Length)
                {
                    throw new InvalidDataException("LZF back reference past the end of the data");
                }
                int source = output.Count - (((control & 0x1f) << 8) | inputBytes[position++]) - 1;
                if (source < 0)
                {
                    throw new InvalidDataException("LZF back reference before the start of the data");
                }
                output.CopyFrom(source, length);
            }
        }
        return output.ToArray();
    }

    private static int Hash(byte[] data, int position)
    {
        int value = (data[position] << 16) | (data[position + 1] << 8) | data[position + 2];
        return (int)(unchecked((uint)value * 2654435761u) >> (32 - HashLog));
    }

    private static void WriteLiterals(byte[] data, int start, int end, Buffer output)
    {
        while (start < end)
        {
            int count = Math.Min(MaxLiteral, end - start);
            output.Add((byte)(count - 1));
            output.Add(data, start, count);
            start += count;
        }
    }

    /// <summary>A growing byte array.</summary>
    private sealed class Buffer
    {
        private byte[] _bytes;

        public int Count { get; private set; }

        public Buffer(int capacity)
        {
            _bytes = new byte[Math.Max(capacity, 16)];
        }

        public void Add(byte value)
        {
            Reserve(1);
            _bytes[Count++] = value;
        }

        public void Add(byte[] data, int start, int count)
        {
            Reserve(count);
            Array.Copy(data, start, _bytes, Count, count);
            Count += count;
        }

        /// <summary>Byte by byte, so a reference may repeat the bytes it is producing.</summary>
        public void CopyFrom(int source, int count)
        {
            Reserve(count);
            for (int i = 0; i < count; i++)
            {
                _bytes[Count++] = _bytes[source + i];
            }
        }

        public byte[] ToArray()
        {
            var result = new byte[Count];
            Array.Copy(_bytes, result, Count);
            return result;
        }

        private void Reserve(int count)
        {
            if (Count + count > _bytes.Length)
            {
                Array.Resize(ref _bytes, Math.Max(_bytes.Length * 2, Count + count));
            }
        }
    }
}
