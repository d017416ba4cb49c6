/*
 * Writes triangle data into a Unity mesh through MeshWrite and then seals it; sealing must come
 * second so it works on the freshly written vertices.
 */
using UnityEngine;

namespace TordeRel.Geometry
{
    public class SealedMeshWrite : IMeshWrite
    {
        private readonly MeshWrite meshWrite;

        public SealedMeshWrite(MeshWrite meshWrite)
        {
            this.meshWrite = meshWrite;
        }

        public void Write(Mesh mesh)
        {
            meshWrite.Write(mesh);
            new MeshSealing(mesh).Seal();
        }
    }
}
