/*
 * Copies whatever remains of one stream into another in 8192-byte chunks, after rejecting a null
 * source or destination.
 */
using System;
using System.IO;
using UnityEngine;

namespace Assets.Game.Assets
{
    public static class StreamExtensions
    {
        public static void CopyTo(this Stream src, Stream dest)
        {
            if (src == null)
            {
                throw new ArgumentNullException(nameof(src));
            }

            if (dest == null)
            {
                throw new ArgumentNullException(nameof(dest));
            }

            int bytesRead;
            var buffer = new byte[8192];

            // A zero-byte read ends the loop, and a short read writes only the bytes it returned.
            while ((bytesRead = src.Read(buffer, 0, buffer.Length)) != 0)
            {
                dest.Write(buffer, 0, bytesRead);
            }
        }
    }
}
