/*
 * Builds a checksum of a scene's physics state. It gathers every Rigidbody under each root object,
 * inactive ones included, and passes them to a ChecksumWatcher. Per-type column headers and byte
 * serializers go along with them. The Rigidbody serializer lives in ChecksumWatcher; the Transform
 * one here writes local position, rotation and scale. The three working lists are fields that are
 * cleared and refilled on each call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TelroDex
{
    public class ConstructionSpotChecksum
    {

        const string bodyChecksumHeader =
     "[--Pos-x--] [--Pos-y--] [--Pos-z--] [--Rot-x--] [--Rot-y--] [--Rot-z--] [--Rot-w--] [--Vel-x--] [--Vel-y--] [--Vel-z--] [Ang-Vel-x] [Ang-Vel-y] [Ang-Vel-z] [--Mass---] [--CoM-x--] [--CoM-y--] [--CoM-z--] [InerTen-x] [InerTen-y] [InerTen-z] [InerTenRx] [InerTenRy] [InerTenRz] [InerTenRw]\n";
        /// <summary>
        /// Ten columns, matching the order GetBytes(Transform) writes: three position, four
        /// rotation and three scale values.
        /// </summary>
        const string transformChecksumHeader =
    "[--Pos-x--] [--Pos-y--] [--Pos-z--] [--Rot-x--] [--Rot-y--] [--Rot-z--] [--Rot-w--] [--Sca-x--] [--Sca-y--] [--Sca-z--]\n";

        public static readonly Dictionary<Type, string> headers = new Dictionary<Type, string>()
        {
            { typeof(Rigidbody), bodyChecksumHeader },
            { typeof(Transform), transformChecksumHeader }
        };

        /// <summary>
        /// Keyed by exact component type. Each callback casts the untyped component back to that
        /// type before serializing it.
        /// </summary>
        public static readonly Dictionary<Type, Func<object, List<byte>>> getBytesCallbacks = new Dictionary<Type, Func<object, List<byte>>>()
        {
            { typeof(Rigidbody), o => ChecksumWatcher.GetBytes(o as Rigidbody) },
            { typeof(Transform), o => GetBytes(o as Transform) }
        };

        /// <summary>
        /// All values are local-space, so the bytes describe a transform relative to its parent.
        /// </summary>
        static List<byte> GetBytes(Transform transform)
        {
            List<byte> result = new List<byte>();
            Vector3 tempVector = transform.localPosition;
            result.AddRange(ChecksumWatcher.GetBytes(tempVector.x));
            result.AddRange(ChecksumWatcher.GetBytes(tempVector.y));
            result.AddRange(ChecksumWatcher.GetBytes(tempVector.z));
            Quaternion tempQuat = transform.localRotation;
            result.AddRange(ChecksumWatcher.GetBytes(tempQuat.x));
            result.AddRange(ChecksumWatcher.GetBytes(tempQuat.y));
            result.AddRange(ChecksumWatcher.GetBytes(tempQuat.z));
            result.AddRange(ChecksumWatcher.GetBytes(tempQuat.w));
            tempVector = transform.localScale;
            result.AddRange(ChecksumWatcher.GetBytes(tempVector.x));
            result.AddRange(ChecksumWatcher.GetBytes(tempVector.y));
            result.AddRange(ChecksumWatcher.GetBytes(tempVector.z));
            return result;
        }

        List<GameObject> rootGameObjects = new List<GameObject>();
        List<Component> components = new List<Component>();
        List<Rigidbody> temporaryRigidbodies = new List<Rigidbody>();

        public void CreateChecksum(ChecksumWatcher checksumWatcher, Scene scene)
        {
            rootGameObjects.Clear();
            scene.GetRootGameObjects(rootGameObjects);
            components.Clear();
            foreach (GameObject rootGameObject in rootGameObjects)
            {
                // Cleared for each root, so only that root's bodies are appended to the combined
                // list.
                temporaryRigidbodies.Clear();
                // Only Rigidbodies are gathered, so this method never uses the Transform entries
                // in the dictionaries.
                rootGameObject.GetComponentsInChildren(true, temporaryRigidbodies);
                components.AddRange(temporaryRigidbodies);
            }
            checksumWatcher.CreateChecksum(components, headers, getBytesCallbacks);
        }
    }
}
