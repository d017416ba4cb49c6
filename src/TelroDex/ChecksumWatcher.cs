using System;
using System.Collections.Generic;
using UnityEngine;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;

namespace TelroDex
{
    /// <summary>
    /// Checksums the physics state of a scene, so runs of the same simulation can be compared for
    /// determinism.
    /// </summary>
    public class ChecksumWatcher : InitializationBehaviour
    {
        readonly List<byte> bytes = new List<byte>();

        /// <summary>
        /// Adler-32 of the last checksummed state.
        /// </summary>
        public uint Checksum { get; private set; }

        public static IEnumerable<byte> GetBytes(float value)
        {
            return BitConverter.GetBytes(value);
        }

        /// <summary>
        /// Position, rotation, velocity and angular velocity, as floats.
        /// </summary>
        public static List<byte> GetBytes(Rigidbody rigidbody)
        {
            var result = new List<byte>();
            var position = rigidbody.position;
            var rotation = rigidbody.rotation;
            var velocity = rigidbody.velocity;
            var angularVelocity = rigidbody.angularVelocity;
            foreach (var value in new[] { position.x, position.y, position.z, rotation.x, rotation.y, rotation.z, rotation.w,
                         velocity.x, velocity.y, velocity.z, angularVelocity.x, angularVelocity.y, angularVelocity.z })
            {
                result.AddRange(GetBytes(value));
            }
            return result;
        }

        /// <summary>
        /// Checksums the components in order, each by the callback for its type; components of other
        /// types are skipped. The headers name the values written per type and go into the log.
        /// </summary>
        public void CreateChecksum(List<Component> components, Dictionary<Type, string> headers, Dictionary<Type, Func<object, List<byte>>> getBytesCallbacks)
        {
            bytes.Clear();
            var counts = new Dictionary<Type, int>();
            foreach (var component in components)
            {
                if (component == null || !getBytesCallbacks.TryGetValue(component.GetType(), out var getBytes))
                    continue;
                bytes.AddRange(getBytes(component));
                counts.TryGetValue(component.GetType(), out int count);
                counts[component.GetType()] = count + 1;
            }

            Checksum = Adler32.ComputeChecksum(bytes.ToArray());

            foreach (var pair in counts)
            {
                headers.TryGetValue(pair.Key, out var header);
                Debug.Log($"[ChecksumWatcher] {pair.Value} x {pair.Key.Name} ({header})");
            }
            Debug.Log($"[ChecksumWatcher] Checksum {Checksum:X8}");
        }
    }
}
