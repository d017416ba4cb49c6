/*
 * Reduces the vertex and triangle count of a Unity triangle mesh by removing vertices that lie in
 * flat regions and refilling each gap with a triangle fan, while keeping the surface shape,
 * submesh membership and UV gradients. LoadMesh must run first. It copies the mesh attributes into
 * linked lists of vertices and triangles plus an edge-to-triangles dictionary, merges duplicate or
 * near-coincident vertices and drops degenerate triangles. SimplifyToMesh then repeats planar
 * reduction until an iteration changes nothing or the iteration cap is reached, optionally nudges
 * T-junction vertices, and writes the graph back through SetMeshData. AddTriangle and
 * RemoveTriangle keep the shared vertices, triangles and edges collections consistent with each
 * vertex's own triangle and edge lists.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace ZALVETIA.LosslessMeshSimplifier
{
    /// <summary>
    /// Holds the topology of one loaded mesh between LoadMesh and Simplify. After Dispose, or after
    /// a rejected load, LoadMesh must run again before simplifying can do anything.
    /// </summary>
    public class LosslessMeshSimplifier : IDisposable
    {
        /// <summary>
        /// Kept vertices in load order. At load time each vertex's remappedIndex equals its
        /// position here, which lets LoadMesh index verticesArray with the mapped indices.
        /// </summary>
        LinkedList<Vertex> vertices;
        /// <summary>
        /// Maps each edge to the triangles that use it. One triangle marks a border edge and two
        /// mark an interior edge. When its last triangle is removed, the entry is deleted and also
        /// unlinked from both end vertices.
        /// </summary>
        Dictionary<Edge, List<Triangle>> edges;
        LinkedList<Triangle> triangles;
        /// <summary>
        /// Holds only the UV channels that had data at load time, in channel order. Entry j of a
        /// vertex's uv array belongs to uvChannel[j], and channelIndex is the Unity slot that
        /// SetMeshData writes back to.
        /// </summary>
        List<UVChannelData> uvChannel;
        Mesh unityMesh;
        SimplifyOptions options;
        public SimplifyStats Stats {
            get {
                return stats;
            }
        }
        /// <summary>
        /// Created fresh by LoadMesh and accumulated across all iterations and the T-junction pass.
        /// </summary>
        SimplifyStats stats;
        bool hasColors;
        bool hasColors32;
        bool hasNormals;
        bool hasTangents;
        /// <summary>
        /// Set when LoadMesh rejects the mesh, so SimplifyToMesh returns false instead of throwing.
        /// </summary>
        bool unsupportedMeshtype;

        /// <summary>
        /// Unity exposes uv through uv8, so the valid channel indices are 0 to 7.
        /// </summary>
        const int unityUVChannels = 8;

        /// <summary>
        /// Result of CanPotentiallyRemoveVertex, which tells TryToReduceVertex how to build the
        /// ring of neighbours. NoTriangles marks a vertex without edges, which is removed with no
        /// refill.
        /// </summary>
        enum RemoveReason
        {
            DontRemove,
            NoTriangles,
            ParallelOuterEdge,
            InnerEdge
        }

        struct UVChannelData
        {
            public int channelIndex;
            public Vector2[] UVs;
        }

        /// <summary>
        /// Without a mesh, LoadMesh must be called before Simplify. Otherwise unityMesh is null and
        /// unsupportedMeshtype is false, so SimplifyToMesh throws "No Mesh loaded".
        /// </summary>
        public LosslessMeshSimplifier(SimplifyOptions options = null)
        {
            SetOptions(options);
        }

        public LosslessMeshSimplifier(Mesh mesh, SimplifyOptions options = null)
        {
            SetOptions(options);
            LoadMesh(mesh);
        }

        /// <summary>
        /// Options are read both while loading (merge radius, remove flags) and while simplifying,
        /// so changing them after LoadMesh only affects the later stages.
        /// </summary>
        public void SetOptions(SimplifyOptions options)
        {
            if (options == null) {
                this.options = new SimplifyOptions();
            } else {
                this.options = options;
            }
        }

        /// <summary>
        /// Also called by LoadMesh when a mesh is rejected. Because unityMesh is then null,
        /// Simplify(out) hands back null. uvChannel and stats are not cleared.
        /// </summary>
        public void Dispose()
        {
            unityMesh = null;
            vertices = null;
            edges = null;
            triangles = null;
        }

        /// <summary>
        /// The checks run in a fixed order: bone weights, then blend shapes, then the topology of
        /// each submesh. The first check that fails supplies the reason text.
        /// </summary>
        public bool IsMeshTypeSupported(Mesh mesh, out object reason)
        {
            // Not yet Supported / Checked:
            if (mesh.boneWeights.Length > 0) {
                reason = "Has bones";
                return false;
            }
            if (mesh.blendShapeCount > 0) {
                reason = "Has blendshapes";
                return false;
            }
            for (int i = 0; i < mesh.subMeshCount; i++) {
                if (mesh.GetTopology(i) != MeshTopology.Triangles) {
                    reason = "Has topology other than triangles";
                    return false;
                }
            }
            // Sonst alles OK
            reason = "";
            return true;
        }

        public void LoadMesh(Mesh mesh)
        {
            // Stats are reset before the readability check, so Stats reports zeroes even when
            // loading fails.
            stats = new SimplifyStats();
            unityMesh = mesh;
            // An unreadable mesh has no CPU-side data to copy, so it is flagged as unsupported and
            // released.
            if (!mesh.isReadable) {
                Debug.LogError("Mesh " + mesh.name + " is not readable (import settings!)");
                unsupportedMeshtype = true;
                Dispose();
                return;
            }
            object reason;
            if (!IsMeshTypeSupported(mesh, out reason)) {
                unsupportedMeshtype = true;
                Debug.LogError("Mesh " + mesh.name + " is of unsupported type: Reason: " + reason);
                Dispose();
                return;
            }
            unsupportedMeshtype = false;

            // Initialization
            vertices = new LinkedList<Vertex>();
            edges = new Dictionary<Edge, List<Triangle>>();
            triangles = new LinkedList<Triangle>();
            uvChannel = new List<UVChannelData>();

            // Load Mesh
            var descriptors = mesh.GetVertexAttributes();
            // Colours stored as UNorm8 in the vertex layout are read through colors32 so the byte
            // values survive. Otherwise the float colors are used. At most one of hasColors and
            // hasColors32 can end up true.
            hasColors32 = false;
            hasColors = false;
            if (!options.removeColor) {
                hasColors32 = descriptors.Any(x => x.attribute == VertexAttribute.Color && x.format == VertexAttributeFormat.UNorm8);
            }
            
            var meshVertices = mesh.vertices;
            var meshNormals = mesh.normals;
            hasNormals = IsValidArray(meshNormals);
            Color[] meshColors = null;
            Color32[] meshColors32 = null;

            if (hasColors32)
            {
                meshColors32 = mesh.colors32;
                hasColors32 = IsValidArray(meshColors32);
            }
            else
            {
                meshColors = mesh.colors;
                hasColors = !options.removeColor && IsValidArray(meshColors);
            }

            var meshTangents = mesh.tangents;
            // Tangents are dropped together with the UVs when removeAllUVs is set.
            hasTangents = !options.removeAllUVs && IsValidArray(meshTangents);

            if (!options.removeAllUVs)
            {
                // Load uv channels from Unity (skipping unused channels)
                for (int i = 0; i < unityUVChannels; i++)
                {
                    Vector2[] meshUV = GetMeshUVChannel(unityMesh, i);
                    if (IsValidArray(meshUV))
                    {
                        uvChannel.Add(new UVChannelData() { channelIndex = i, UVs = meshUV });
                    }
                }
            }

            // Load vertices
            var redundantVertexCount = 0;
            // Maps each original vertex index to the index of the kept vertex that represents it.
            // Triangle creation reads it.
            int[] mapping = new int[meshVertices.Length];
            // Exact-match lookup keyed by the VertexData cast. The first vertex with given data
            // claims its index and later identical vertices reuse it.
            var redundantVertices = new Dictionary<VertexData, int>();
            
            int vertexIndex = 0;
            // Largest distance of any vertex from the mesh origin, used to scale the relative
            // merge radius.
            var maxBoundsDirection = 0f;
            for (var i = 0; i < meshVertices.Length; i++) {
	            maxBoundsDirection = Mathf.Max(maxBoundsDirection, meshVertices[i].magnitude);
            }

            var vertexOctree = CreateEmptyOctree();
            // Uses the larger of the absolute and relative radii. For example, a relative radius
            // of 0.001 with the farthest vertex 50 units away gives 0.05, unless the absolute
            // radius is larger.
            float vertexMergeRadius = Mathf.Max(options.vertexMergeRadius_Absolute, options.vertexMergeRadius_Relative * maxBoundsDirection);
            for (var i = 0; i < meshVertices.Length; ++i) {
                var vertex = new Vertex(meshVertices[i]);
                if (hasNormals) {
                    vertex.normal = meshNormals[i];
                }
                if (hasColors) {
                    vertex.col = meshColors[i];
                }
                if (hasColors32) {
                    vertex.col32 = meshColors32[i];
                }
                if (hasTangents) {
                    vertex.tangents = meshTangents[i];
                }
                vertex.uv = new Vector2[uvChannel.Count];
                for (var j = 0; j < uvChannel.Count; j++) {
                    vertex.uv[j] = uvChannel[j].UVs[i];
                }
                vertex.oldIndex = i;

                int redVIndex;
                // An exact duplicate is counted as redundant and mapped to the earlier vertex. It
                // is never added to the vertices list.
                if (options.removeRedundantVertices && redundantVertices.TryGetValue((VertexData)vertex, out redVIndex)) {
                    redundantVertexCount++;
                    mapping[i] = redVIndex;
                }
                else {
                    // finding vertex to merge
                    Vertex vertexToMerge = null;

                    // Looks for near duplicates only when merging is on and the radius is
                    // positive. Among the octree points within the radius whose attributes match
                    // per DoAttributesMatch, the closest one wins. The large starting minDistance
                    // lets any candidate qualify.
                    if (options.removeRedundantVertices && vertexMergeRadius > 0f) {
                        var points = vertexOctree.GetNearby(new Octree.Point(vertex.pos.x, vertex.pos.y, vertex.pos.z), vertexMergeRadius);
                        float minDistance = 9e9f;
                        foreach (var p in points) {
                            var d = Vector3.Distance(p.pos, vertex.pos);
                            if (p.DoAttributesMatch(vertex) && d < minDistance) {
                                minDistance = d;
                                vertexToMerge = p;
                            }
                        }
                    }

                    if (vertexToMerge != null) {
                        redundantVertexCount++;
                        // The merged vertex takes the position and attributes of the vertex it
                        // maps to. Its own values are discarded.
                        mapping[i] = vertexToMerge.remappedIndex;
                    } else {
                        // A new kept vertex gets the next consecutive index, so remappedIndex, its
                        // position in vertices and its position in verticesArray all agree.
                        redundantVertices[(VertexData)vertex] = vertexIndex;
                        vertex.remappedIndex = vertexIndex;
                        vertices.AddLast(vertex);
                        if (options.removeRedundantVertices && vertexMergeRadius > 0f) {
                            // The octree is filled only when the near-duplicate search above can
                            // query it.
                            vertexOctree.Add(vertex, new Octree.Point(vertex.pos.x, vertex.pos.y, vertex.pos.z));
                        }
                        mapping[i] = vertexIndex;
                        vertexIndex++;
                    }
                }
            }
            // Snapshot array, so triangle creation can look up vertices by mapped index without
            // walking the linked list.
            var verticesArray = vertices.ToArray();
            if (redundantVertexCount > 0 && options.debugOutput) { Debug.Log($"{redundantVertexCount} redundant vertices removed"); }
            stats.redundantVerticesRemoved = redundantVertexCount;

            // Create Triangles
            int invTriangles = 0;
            // Reads each submesh's index range separately so that every Triangle records its
            // submesh number.
            for (var subMesh = 0; subMesh < mesh.subMeshCount; subMesh++) {
                var subMeshDescription = mesh.GetSubMesh(subMesh);
                var unityTriangles = mesh.triangles;
                // The body advances index three times per triangle, relying on the triangle-only
                // topology checked in IsMeshTypeSupported.
                for (var index = subMeshDescription.indexStart; index < subMeshDescription.indexStart + subMeshDescription.indexCount; ) {
                    var v0 = mapping[unityTriangles[index++]];
                    var v1 = mapping[unityTriangles[index++]];
                    var v2 = mapping[unityTriangles[index++]];

                    // Triangles whose corners collapsed onto the same kept vertex after merging
                    // are dropped and counted.
                    if (v0 == v1 || v1 == v2 || v2 == v0) {
                        invTriangles++;
                        continue;
                    }

                    // Check for area of triangle.
                    var t0 = verticesArray[v0];
                    var t1 = verticesArray[v1];
                    var t2 = verticesArray[v2];
                    
                    // The cross product of the two unit edge directions has a magnitude equal to
                    // the sine of the corner angle at t0. With a tolerance of 0.001, a corner of
                    // 0.05 degrees (sine about 0.00087) is rejected. AddTriangle repeats this
                    // test, but only here is the rejection counted in stats.
                    Vector3 edge01Dir = (t1.pos - t0.pos).normalized;
                    Vector3 edge02Dir = (t2.pos - t0.pos).normalized;
                    Vector3 edgeCross = Vector3.Cross(edge01Dir, edge02Dir);

                    if (edgeCross.magnitude < options.edgeInLineTolerance) {
                        invTriangles++;
                        continue;
                    }

                    AddTriangle(t0, t1, t2, subMesh);
                }
            }
            if (invTriangles > 0 && options.debugOutput) { Debug.Log($"{invTriangles} invalid triangle(s) removed!"); }
            stats.invalidTrianglesRemoved = invTriangles;
        }

        /// <summary>
        /// Maps 0 to 7 onto uv through uv8. Any other index yields null, which IsValidArray treats
        /// as an absent channel.
        /// </summary>
        static Vector2[] GetMeshUVChannel(Mesh unityMesh, int channel)
        {
            switch (channel) {
                case 0: return unityMesh.uv;
                case 1: return unityMesh.uv2;
                case 2: return unityMesh.uv3;
                case 3: return unityMesh.uv4;
                case 4: return unityMesh.uv5;
                case 5: return unityMesh.uv6;
                case 6: return unityMesh.uv7;
                case 7: return unityMesh.uv8;
            }
            return null;
        }

        /// <summary>
        /// Indices outside 0 to 7 are ignored. Passing null clears the channel, which ClearMesh
        /// relies on.
        /// </summary>
        static void SetMeshUVChannel(Mesh unityMesh, int channel, Vector2[] uv)
        {
            switch (channel) {
                case 0: unityMesh.uv = uv; break;
                case 1: unityMesh.uv2 = uv; break;
                case 2: unityMesh.uv3 = uv; break;
                case 3: unityMesh.uv4 = uv; break;
                case 4: unityMesh.uv5 = uv; break;
                case 5: unityMesh.uv6 = uv; break;
                case 6: unityMesh.uv7 = uv; break;
                case 7: unityMesh.uv8 = uv; break;
            }
        }

        /// <summary>
        /// Writes the result into a new Mesh and leaves the source untouched. With
        /// generateReadableMesh false, UploadMeshData(true) frees the CPU copy, so the returned
        /// mesh can no longer be read from script.
        /// </summary>
        public bool Simplify(out Mesh simplifiedMesh, bool generateReadableMesh = true)
        {
            Mesh outputMesh = new Mesh();
            if (!SimplifyToMesh(outputMesh)) {
                // On failure, the caller receives the source mesh rather than the empty new one, or
                // null when the source could not be loaded.
                simplifiedMesh = unityMesh;
                return false;
            }
            if (!generateReadableMesh) {
                outputMesh.UploadMeshData(true);
            }
            simplifiedMesh = outputMesh;
            return true;
        }

        /// <summary>
        /// Overwrites the loaded mesh in place. When nothing was reduced, SimplifyToMesh returns
        /// before SetMeshData, so the mesh stays unchanged.
        /// </summary>
        public bool Simplify()
        {
            return SimplifyToMesh(unityMesh);
        }

        bool SimplifyToMesh(Mesh outputMesh)
        {
            // A rejected mesh fails quietly, while a missing mesh throws.
            if (unsupportedMeshtype) { return false; }
            if (unityMesh == null) { throw new Exception("No Mesh loaded"); }

            // Run simplify Iteration.
            for (int i = 0; i < options.maxNumberOfIteration; i++)
            {
                if (options.debugOutput) { Debug.Log($"Simplify iteration {i + 1}"); }
                var vertexCountBefore = vertices.Count;
                var triangleCountBefore = triangles.Count;
                ExecuteSimplifyIteration();
                // Stops at a fixed point, where an iteration left both the vertex count and the
                // triangle count unchanged.
                if (vertices.Count == vertexCountBefore && triangles.Count == triangleCountBefore) { break; }
            }
            // Runs once after all reduction. It only moves vertex positions and never changes
            // topology.
            FixTJunctions();

            // Test if any simplifications took place at all
            if (stats.totalTrianglesReduced + stats.totalVerticesReduced == 0 && stats.TjunctionsFixed == 0) {
                return false;
            }

            // set mesh data from simplified mesh
            SetMeshData(outputMesh);

            // call Unity mesh optimization function
            if (options.callUnityMeshOptimize) {
                // Unity's Mesh.Optimize reorders the vertex and index data for rendering.
                outputMesh.Optimize();
            }
            return true;
        }

        /// <summary>
        /// Create octree based on mesh bounds
        /// </summary>
        /// <returns></returns>
        Octree.PointOctree<Vertex> CreateEmptyOctree()
        {
            // Reads the bounds from unityMesh, so a mesh must be loaded. The octree is sized from
            // the bounds diagonal and centred on the bounds centre.
            var bounds = unityMesh.bounds;
            return new Octree.PointOctree<Vertex>(
                bounds.size.magnitude, 
                new Octree.Point(bounds.center.x, bounds.center.y, bounds.center.z), 
                1f);
        }

        /// <summary>
        /// For each edge, collects the vertices near its centre, within the edge's radius plus the
        /// offset. A vertex that has triangles, is planar and lies on this edge is pushed sideways
        /// within its plane by offsetTjunctions. A value of zero or less disables the pass.
        /// </summary>
        void FixTJunctions()
        {
            if(options.offsetTjunctions <= 0f) return;

            var vertexOctree = CreateEmptyOctree();
            FillOctreeWithVertices(vertexOctree);
            foreach (var e_kv in edges)
            {
	            var edgeCenter = e_kv.Key.center;
	            var nearbyVertices = vertexOctree.GetNearby(new Octree.Point(edgeCenter.x, edgeCenter.y, edgeCenter.z), 
		            e_kv.Key.radius + options.offsetTjunctions);

	            foreach (var vx in nearbyVertices)
	            {
		            if (vx.triangles.Count == 0 || IsPlanarVertex(vx) == false || IsTJunction(vx, e_kv) == false) continue;

		            // When the edge lies in the vertex's plane and surfaceNormal has unit length,
		            // moveDir has length 1 and the vertex moves exactly offsetTjunctions. A vertex
		            // that qualifies for several edges is moved and counted once per edge.
		            Vector3 moveDir = Vector3.Cross(vx.surfaceNormal, e_kv.Key.dir.normalized);
		            vx.pos += moveDir * options.offsetTjunctions;
		            stats.TjunctionsFixed++;
	            }
            }
        }
        
        void FillOctreeWithVertices(Octree.PointOctree<Vertex> vertexOctree)
        {
            foreach (Vertex v in vertices)
            {
                vertexOctree.Add(v, new Octree.Point(v.pos.x, v.pos.y, v.pos.z));
            }
        }

        /// <summary>
        /// Requires the vertex to lie within half the offset of the edge, and every triangle on the
        /// edge to have a normal within normalTolerance of the vertex's surface normal. The list is
        /// walked from the end.
        /// </summary>
        bool IsTJunction(Vertex v, KeyValuePair<Edge, List<Triangle>> e_kv)
        {
            Edge edge = e_kv.Key;
            // test if vertex is positioned on edge
            if(MathHelpers.IsVertexOnEdge(v, edge, options.offsetTjunctions * 0.5f))
            {
                
                // test alignment (within a tolerance value) between surface normals
                Vector3 surfNormal = v.surfaceNormal;
                for (int i = e_kv.Value.Count; i > 0;)
                {
                    var t = e_kv.Value[--i];
                    if(!IsSurfaceNormalWithinTolerance(surfNormal, t.normal))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Every triangle touching the vertex must face within normalTolerance of its surface
        /// normal. A vertex with no triangles passes, which is why FixTJunctions filters those out
        /// first.
        /// </summary>
        bool IsPlanarVertex(Vertex v)
        {
            Vector3 surfaceNormal = v.surfaceNormal;
            for(int i = 0; i < v.triangles.Count; i++)
            {
                Triangle t = v.triangles[i].Value;
                if (IsSurfaceNormalWithinTolerance(surfaceNormal, t.normal.normalized) == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Planar reduction is the only step. With it switched off, the first iteration changes
        /// nothing and the loop in SimplifyToMesh exits.
        /// </summary>
        void ExecuteSimplifyIteration()
        {
            if(options.reducePlanarVertices)
                ReducePlanarVertices();
        }

        /// <summary>
        /// Planar vertex reduction loop
        /// </summary>
        void ReducePlanarVertices()
        {
            var vnode = vertices.First;
            while (vnode != null)
            {
                // The next node is captured before processing because TryToReduceVertex removes
                // vnode from the list, and a removed LinkedListNode's Next is null.
                var vnodeNext = vnode.Next;
                var removeReason = CanPotentiallyRemoveVertex(vnode.Value);
                if (removeReason != RemoveReason.DontRemove)
                {
                    // Try remove this vertex and fill gap with triangles
                    if (TryToReduceVertex(vnode, removeReason)) {
                        stats.planarVertexReduced++;
                        // statistics and speed up cancelation
                        if (options.maxNumberOfVerticesPerIteration > 0 && stats.planarVertexReduced >= options.maxNumberOfVerticesPerIteration) {
                            break;
                        }
                    }
                }
                vnode = vnodeNext;
            }
            if (stats.planarVertexReduced > 0 && options.debugOutput) { Debug.Log($"{stats.planarVertexReduced} planar vertices reduced"); }
        }

        IEnumerable<(LinkedListNode<Triangle> node, Edge edge)> GetAdjacentTriangles(Triangle t)
        {
            var list = new List<(LinkedListNode<Triangle> node, Edge edge)>();
            for (int i = 0; i < 3; i++)
            {
                var edge = t.GetEdge(i);
                foreach (var tnode in edge.v0.triangles.Where(x => x.Value.HasEdge(edge)).Concat(edge.v1.triangles.Where(x => x.Value.HasEdge(edge))))
                {
                    if (tnode.Value != t) { // only not the initial triangle
                        if (!list.Any(x => x.node == tnode)) { // if not contained in the list already
                            list.Add((tnode, edge));
                        }
                    }
                }
            }
            return list;
        }

        void AddTriangle(Vertex v0, Vertex v1, Vertex v2, int subMesh)
        {
            AddTriangle(new Triangle(v0, v1, v2, subMesh));
        }

        /// <summary>
        /// Near-degenerate triangles are rejected silently, so a fan may end up with fewer
        /// triangles than the hull size implies.
        /// </summary>
        void AddTriangle(Triangle t)
        {
            Vertex v0 = t.v[0];
            Vertex v1 = t.v[1];
            Vertex v2 = t.v[2];

            // don't add degenerated triangles, otherwise later Recalculate Normals might fail
            Vector3 edge01Dir = (v1.pos - v0.pos).normalized;
            Vector3 edge02Dir = (v2.pos - v0.pos).normalized;
            Vector3 edgeCross = Vector3.Cross(edge01Dir, edge02Dir);

            if (edgeCross.magnitude < options.edgeInLineTolerance) {
                return;
            }

            // The vertex keeps the list node, which RemoveTriangle later passes to
            // Vertex.RemoveTriangle.
            var tnode = triangles.AddLast(t);

            // Add Triangle reference to vertex
            v0.triangles.Add(tnode);
            v1.triangles.Add(tnode);
            v2.triangles.Add(tnode);

            // Add Edges
            for (int i = 0; i < 3; i++)
            {
                var e = t.GetEdge(i);
                // A known edge only gains the triangle. A new edge is also linked to both end
                // vertices, so each distinct edge appears once in a vertex's edge list.
                if (edges.TryGetValue(e, out var edgeValue)) {
                    edgeValue.Add(t);
                }else {
                    edges.Add(e, new List<Triangle> { t });
                    e.v0.AddEdge(e);
                    e.v1.AddEdge(e);
                }
            }
        }

        /// <summary>
        /// Null and empty arrays both count as absent, covering attributes that Unity returns as
        /// empty arrays.
        /// </summary>
        static bool IsValidArray<T>(T[] array)
        {
            return (array != null && array.Length > 0);
        }

        /// <summary>
        /// Builds the ordered ring of neighbours (the hull) from the vertex's sorted edges, finds a
        /// pivot for a valid fan, adds the fan and then removes the old triangles and the vertex.
        /// Nothing is modified when no pivot is found. A vertex without edges skips straight to
        /// removal.
        /// </summary>
        bool TryToReduceVertex(LinkedListNode<Vertex> vnode, RemoveReason removeReason)
        {
            var v = vnode.Value;
            if (v.edges.Count > 0)
            {
                var hull = new List<Vertex>();
                if(removeReason == RemoveReason.ParallelOuterEdge)
                {
                    // For a straight border vertex, the hull follows the sorted edge order from
                    // index 0.
                    for(int i = 0; i < v.edges.Count; i++)
                    {
                        var e = v.GetEdgeVertex(i);
                        hull.Add(e);
                    }
                }else if (removeReason == RemoveReason.InnerEdge)
                {
                    // The ring starts at the edge that GetClosestEdgeIndex picks and passes one
                    // index per edge. For example, with 5 edges and closestIndex 3, the loop
                    // passes indices 4 through 7 after adding index 3.
                    int closestIndex = v.GetClosestEdgeIndex();
                    hull.Add(v.GetEdgeVertex(closestIndex));
                    for (int i = closestIndex + 1; i < v.edges.Count + closestIndex; i++)
                    {
                        hull.Add(v.GetEdgeVertex(i));
                    }
                }
                
                if(hull.Count==0)
                {
                    Debug.LogError("ReduceVertex hull.Count == 0");
                    return false;
                }
                // Outer Hull Triangle Fan - Needed for UVs support.
                int pivotIndex = FindHullTriangulationPivot(hull, v.AverageTriangleNormal());
                if (pivotIndex < 0)
                {
                    return false;
                }
                // The submesh is read before the removals below, which empty v.triangles.
                // CanPotentiallyRemoveVertex already ensured that all of these triangles share one
                // submesh.
                FillHullWithTriangles(hull, pivotIndex, v.triangles[0].Value.subMesh);

                // remove vertex and fill gab
                var trianglesToRemove = v.triangles.ToArray();
                foreach (var t in trianglesToRemove)
                {
                    RemoveTriangle(t);
                }
                // A fan over a ring of n vertices holds n - 2 triangles. For example, an interior
                // vertex with 6 triangles and 6 neighbours is replaced by 4 triangles, a reduction
                // of 2.
                stats.planarTriangleReduced += trianglesToRemove.Length - (hull.Count - 2);
            }
            // Removing every triangle should have deleted all of the vertex's edges through
            // RemoveTriangle. The vertex is removed regardless.
            if(v.edges.Count > 0)
            {
                Debug.LogError("Internal Error RemoveVertex - v.edges.Count > 0");
            }
            vertices.Remove(vnode);

            return true;
        }

        /// <summary>
        /// Tries each hull vertex as the pivot in turn. Every diagonal to a non-adjacent hull
        /// vertex (offsets 2 to Count - 2) must lie inside the pivot's corner and cross no hull
        /// edge. For a hull of 3 the inner loop is empty, so index 0 is returned.
        /// </summary>
        int FindHullTriangulationPivot(List<Vertex> hull, Vector3 normal)
        {
            for (int i = 0; i < hull.Count; i++)
            {
                var pivot = hull[i];
                bool currPivotValid = true;
                for (int j = 2; j <= hull.Count - 2; j++)
                {
                    Edge e = new Edge(pivot, hull[(i + j) % hull.Count]);
                    if (!IsEdgeInsideHull(e, hull, i, normal))
                    {
                        currPivotValid = false;
                        break;
                    }
                    if (IntersectHullWithEdge(hull, e, normal))
                    {
                        currPivotValid = false;
                        break;
                    }
                }
                if (currPivotValid)
                {
                    return i;
                }
            }
            return -1;
        }

        bool IsEdgeInsideHull(Edge e, List<Vertex> hull, int pivotIndex, Vector3 normal)
        {
            // Measures the angle from the direction toward the next hull vertex to the direction
            // toward the previous one around the normal, shifted into 0 to 360 degrees. The
            // diagonal must fall strictly inside that sweep, with a 0.0036 degree margin at both
            // ends. For example, a 90 degree corner accepts a diagonal at 45 degrees but rejects
            // one at 100 degrees.
            Vector3 to1 = hull[(pivotIndex + 1) % hull.Count].pos - hull[pivotIndex].pos;
            Vector3 to2 = hull[(pivotIndex + hull.Count - 1) % hull.Count].pos - hull[pivotIndex].pos;
            var a0 = Vector3.SignedAngle(to1, to2, normal);
            var a1 = Vector3.SignedAngle(to1, e.dir, normal);
            if (a0 < 0) { a0 += 360f; }
            if (a1 < 0) { a1 += 360f; }
            return a1 < a0 - 0.0036f && a1 > 0.0036f;
        }

        /// <summary>
        /// Hull edges that share a vertex with the diagonal are skipped, because they always touch
        /// it at that vertex.
        /// </summary>
        bool IntersectHullWithEdge(List<Vertex> hull, Edge edge, Vector3 hullNormal)
        {
            for (int i = 0; i < hull.Count; i++)
            {
                Edge hullEdge = new Edge(hull[i], hull[(i + 1) % hull.Count]);
                if (!edge.SharesSameVertex(hullEdge) && DoEdgesIntersectOnPlane(hullEdge, edge, hullNormal))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Fans out from the pivot with wrapping indices. For a hull of 5 with pivot 3, the
        /// triangles are (3,4,0), (3,0,1) and (3,1,2).
        /// </summary>
        void FillHullWithTriangles(List<Vertex> hull, int pivotIndex, int subMesh)
        {
            for (int i = 1; i < hull.Count - 1; i++)
            {
                AddTriangle(hull[pivotIndex], hull[(pivotIndex + i) % hull.Count], hull[(pivotIndex + i + 1) % hull.Count], subMesh);
            }
        }

        /// <summary>
        /// For each of the three edges, either drops t from the edge's list or, when t was the
        /// edge's last triangle, deletes the edge and unlinks it from both ends. The triangle's
        /// node is also unlinked from each corner before the triangle leaves the main list.
        /// </summary>
        void RemoveTriangle(LinkedListNode<Triangle> tnode)
        {
            var t = tnode.Value;
            // remove triangle from edges
            for (int i = 0; i < 3; i++)
            {
                var e = t.GetEdge(i);
                if (!edges.TryGetValue(e, out var ev)) {
                    Debug.LogError("Edge not found");
                }
                if (edges[e].Count > 1) {
                    if (!edges[e].Remove(t)) { Debug.LogError("Triangle not found"); }
                }else {
                    edges.Remove(e);
                    e.v0.RemoveEdge(e);
                    e.v1.RemoveEdge(e);
                }
                t.v[i].RemoveTriangle(tnode);
            }
            triangles.Remove(t);
        }

        /// <summary>
        /// Scans consecutive pairs in the sorted edge list for border edges, which have exactly one
        /// triangle. Returns the single adjacent pair, checking the wrap-around pair with the last
        /// edge only at index 0. Returns null when there is no pair, when a third border edge
        /// appears or when a border edge has no border neighbour. For example, sorted [A,B,C,D]
        /// with A and D on the border yields [D,A].
        /// </summary>
        Edge[] GetOuterEdges(Vertex v)
        {
            var e = new Edge[2];
            bool edgeAdded = false;
            int edgeNum = v.edges.Count;

            for(int i = 0; i < v.edges.Count - 1; i++)
            {
                Edge e0 = v.edges[i];
                Edge e1 = v.edges[i + 1];

                // When we find an Edge that has only 1 triangle
                if (edges[e0].Count == 1)
                {
                    // Have we already found an edge - then kill
                    if (edgeAdded)
                    {
                        return null; //found a third one
                    }
                    // check for 2 touching edges
                    if(edges[e1].Count == 1)
                    {
                        e[0] = e0;
                        e[1] = e1;
                        i++; // skip if made it in here.
                        edgeAdded = true;
                    }
                    // if first run
                    else if(i == 0)
                    {
                        // check the last edge
                        var e2 = v.edges[(i + edgeNum -1) % edgeNum];
                        if(edges[e2].Count == 1)
                        {
                            e[0] = e2;
                            e[1] = e0;
                            edgeAdded = true;
                        }
                    }
                    else
                    {
                        return null; // Exit found before i-2 // There is a skip in the edges.
                    }
                }
            }
            if (!edgeAdded) { return null; }
            return e;
        }


        bool IsOuterEdgeVertex(Vertex v)
        {
            return GetOuterEdges(v) != null;
        }

        /// <summary>
        /// A vertex counts as inner when every edge has two triangles. A border vertex also counts
        /// when its two border edges point the same way within tolerance. In that case v.edges may
        /// have e[0] and e[1] swapped, which changes the ring order that TryToReduceVertex walks.
        /// </summary>
        bool IsInnerVertex(Vertex v)
        {
            if (v.edges.All(e => edges[e].Count == 2))
            {
                //radially surrounded.
                return true;
            }

            var e = GetOuterEdges(v);
            if (e == null)
            {
                return false; // Exited on the outer edge search first.
            }

            if (AreEdgesDirectInLine(e[0], e[1]))
            {
                var eIndex0 = v.edges.IndexOf(e[0]);
                var edgeNum = v.edges.Count;
                var eIndex1 = v.edges.IndexOf(e[1]);
                var eIndex2 = (eIndex1 + 1) % edgeNum;
                var v2 = v.edges[eIndex2].v1;
                if (!v2.HasEdge(new Edge(v2, e[1].v1)))
                {
                    var tempLastEdge = v.edges[eIndex0];
                    v.edges[eIndex0] = v.edges[eIndex1];
                    v.edges[eIndex1] = tempLastEdge;
                }
                return true;
            }
            return false;
        }


        /// <summary>
        /// The checks run in this order. First, a vertex with no edges can be removed if the option
        /// allows it. The vertex is kept if its triangles span more than one submesh or are not
        /// coplanar within normalTolerance. It is also kept if any UV channel's gradient differs
        /// between triangles, since then the refill would distort texturing. A vertex with no
        /// edges is kept when the option does not allow removing it.
        /// </summary>
        RemoveReason CanPotentiallyRemoveVertex(Vertex v)
        {
            if (v.edges.Count == 0)
            {
                return options.removeVerticesWithoutTriangles ? RemoveReason.NoTriangles : RemoveReason.DontRemove;
            }
            Vector3 surfaceNormal = v.surfaceNormal;
            // The first triangle's submesh is the reference. A vertex that touches more than one
            // submesh is kept.
            int submesh = v.triangles[0].Value.subMesh;
            foreach (var t in v.triangles)
            {
                if (t.Value.subMesh != submesh)
                {
                    return RemoveReason.DontRemove;
                }
                if (!IsSurfaceNormalWithinTolerance(surfaceNormal, t.Value.normal))
                {
                    return RemoveReason.DontRemove;
                }
            }
            // The edges must be sorted by angle before the border and hull logic below runs,
            // because GetOuterEdges and TryToReduceVertex depend on neighbouring indices.
            SortVertexEdges(v);

            // get max edge length
            float maxEdge = 0f;
            foreach(var edge in v.edges)
            {
                float mag = edge.dir.magnitude;
                if(mag > maxEdge)
                {
                    maxEdge = mag;
                }
            }

            // Compare UV's with type/shape
            for (int mapInx = 0; mapInx < uvChannel.Count; mapInx++)
            {
                // Each channel compares every other triangle against triangle 0's gradient, not
                // each pair with every other pair.
                var refMatrix = v.triangles[0].Value.GetUVGradient(mapInx);

                for (int j = 1; j < v.triangles.Count; j++)
                {
                    if(DoUVGradientsMatch(
                        v.triangles[j].Value.GetUVGradient(mapInx),
                        refMatrix,
                        maxEdge) == false)
                    {
                        return RemoveReason.DontRemove;
                    }
                }
            }
            // Checked before the border case. Note that IsInnerVertex may reorder v.edges.
            if (IsInnerVertex(v))
            {
                return RemoveReason.InnerEdge;
            }
            var e = GetOuterEdges(v);
            // A border vertex qualifies only when its two border edges run in opposite directions
            // within edgeInLineTolerance.
            if (e != null && AreEdgesOppositeInLine(e[0], e[1]))
            {
                return RemoveReason.ParallelOuterEdge;
            }
            return RemoveReason.DontRemove;
        }

        bool DoUVGradientsMatch(Matrix4x4 m1, Matrix4x4 m2, float areaDiameter)
        {
            // Dividing by half the longest edge makes the allowed gradient difference correspond
            // to uvTolerance of UV drift across that radius. For example, uvTolerance 0.01 with a
            // longest edge of 2 gives a maximum of 0.01. All four columns must fall within it.
            float maxDist = options.uvTolerance / (areaDiameter * 0.5f);
            for (int i = 0; i < 4; i++)
            {
                if(Vector4.Distance(m1.GetColumn(i), m2.GetColumn(i)) > maxDist)
                {
                    return false;
                }
            }
            return true;
        }

        void SortVertexEdges(Vertex v)
        {
            var n = v.surfaceNormal;
            var up = MathHelpers.GetReferenceUpOnPlane(n);
            // Sorts the edges in descending order of their angle on the vertex's plane, measured
            // from a reference up direction derived from the surface normal.
            v.edges.Sort((x, y) => MathHelpers.GetAngleOnPlane(y.dir, n, up) - MathHelpers.GetAngleOnPlane(x.dir, n, up) < 0f ? -1 : 1);
        }

        bool AreEdgesInLine(Edge edge1, Edge edge2)
        {
            if (!edge1.SharesSameVertex(edge2))
            {
                return false;
            }
            float dot = Vector3.Dot(edge1.dir.normalized, edge2.dir.normalized);
            return Mathf.Sqrt(1f - (dot * dot)) < options.edgeInLineTolerance;
        }

        bool AreEdgesDirectInLine(Edge edge1, Edge edge2)
        {
            // The sine of the angle between the unit directions, from sqrt(1 - dot²), is compared
            // with the tolerance. A negative dot means opposing directions and fails. For example,
            // 1 degree apart gives about 0.0175, which a tolerance of 0.02 accepts.
            float dot = Vector3.Dot(edge1.dir.normalized, edge2.dir.normalized);
            if (dot < 0f)
            {
                return false;
            }
            // Use the pythagorean theorem
            return Mathf.Sqrt(1f - (dot * dot)) < options.edgeInLineTolerance;
        }

        bool AreEdgesOppositeInLine(Edge edge1, Edge edge2)
        {
            // Negating the dot turns anti-parallel edges into the accepted case. For example,
            // edges 179 degrees apart give 0.99985 and a sine of about 0.0175.
            float dot = -Vector3.Dot(edge1.dir.normalized, edge2.dir.normalized);
            if (dot < 0f)
            {
                return false;
            }
            return Mathf.Sqrt(1f - (dot * dot)) < options.edgeInLineTolerance;
        }

        bool IsSurfaceNormalWithinTolerance(Vector3 normal1, Vector3 normal2)
        {
            // The same sine test on the raw normals, so it depends on them having unit length.
            // Normals facing away from each other are rejected. For example, a tolerance of 0.01
            // allows about 0.57 degrees.
            float dot = Vector3.Dot(normal1, normal2);
            if (dot < 0f)
            {
                return false;
            }
            return Mathf.Sqrt(1f - (dot * dot)) < options.normalTolerance;
        }

        void SetMeshData(Mesh m)
        {
            // Clearing first, triangles before vertices, keeps the old indices from referring
            // beyond a smaller new vertex array.
            ClearMesh(m);
            // Set Vertices
            if (vertices.Count > 65535)
            { // this is the max value of ushort aka UInt16 use int32 for all else.
                // Meshes above 65535 vertices need 32-bit indices. For example, 70000 vertices
                // select UInt32. The format is set before the triangles are assigned so that large
                // indices are accepted.
                m.indexFormat = IndexFormat.UInt32;
            }
            else
            { 
                m.indexFormat = IndexFormat.UInt16;
            }

            var verticesArray = vertices.ToArray();
            Vector3[] vertexPositions = verticesArray.Select(x => x.pos).ToArray();
            m.vertices = vertexPositions;

            // Set Triangles
            int[] triangleIndices = new int[triangles.Count * 3];
            int tidx = 0;
            // newIndex follows list order, which matches the order of vertexPositions and every
            // attribute array below.
            foreach (Vertex v in vertices)
            {
                v.newIndex = tidx++;
            }
            tidx = 0;
            var submeshTriangles = triangles.ToList();
            // Sorting by submesh makes each submesh's indices one contiguous range.
            submeshTriangles.Sort((t1, t2) => t1.subMesh - t2.subMesh);
            // A descriptor is closed whenever the submesh number changes, and one more after the
            // loop. For example, triangles in submeshes 0, 0 and 1 yield (start 0, count 6) and
            // (start 6, count 3), counted in indices.
            var currentSubMesh = 0;
            var currentSubMeshStart = 0;
            var subMeshDescriptions = new List<SubMeshDescriptor>();
            foreach (var t in submeshTriangles)
            {
                if (t.subMesh != currentSubMesh)
                {
                    subMeshDescriptions.Add(new SubMeshDescriptor(currentSubMeshStart, tidx - currentSubMeshStart));
                    currentSubMeshStart = tidx;
                    currentSubMesh = t.subMesh;
                }
                triangleIndices[tidx++] = t.v[0].newIndex;
                triangleIndices[tidx++] = t.v[1].newIndex;
                triangleIndices[tidx++] = t.v[2].newIndex;
            }
            subMeshDescriptions.Add(new SubMeshDescriptor(currentSubMeshStart, tidx - currentSubMeshStart));
            m.triangles = triangleIndices;
            // Replaces the submesh layout only after the full index buffer is in place.
            m.SetSubMeshes(subMeshDescriptions, MeshUpdateFlags.Default);

            // Set Normals
            if (hasNormals)
            {
                Vector3[] vertexNormals = new Vector3[vertexPositions.Length];
                for (int i = 0; i < vertexPositions.Length; i++)
                {
                    vertexNormals[i] = verticesArray[i].normal;
                }
                m.normals = vertexNormals;
            }

            // Set Colors
            if (hasColors)
            {
                Color[] vertexColors = new Color[vertexPositions.Length];
                for (int i = 0; i < vertexPositions.Length; i++)
                {
                    vertexColors[i] = verticesArray[i].col;
                }
                m.colors = vertexColors;
            }
            if (hasColors32)
            {
                Color32[] vertexColors32 = new Color32[vertexPositions.Length];
                for (int i = 0; i < vertexPositions.Length; i++)
                {
                    vertexColors32[i] = verticesArray[i].col32;
                }
                m.colors32 = vertexColors32;
            }

            // Set Tangents
            if (hasTangents)
            {
                Vector4[] vertexTangents = new Vector4[vertexPositions.Length];
                for (int i = 0; i < vertexPositions.Length; i++)
                {
                    vertexTangents[i] = verticesArray[i].tangents;
                }
                m.tangents = vertexTangents;
            }

            // Set UVs
            for (int j = 0; j < uvChannel.Count; j++)
            {
                Vector2[] vertexUVs = new Vector2[vertexPositions.Length];
                for (int i = 0; i < vertexPositions.Length; i++)
                {
                    vertexUVs[i] = verticesArray[i].uv[j];
                }
                // Written back to the channel's original Unity slot, not to its position in
                // uvChannel.
                SetMeshUVChannel(m, uvChannel[j].channelIndex, vertexUVs);
            }
        }

        static void ClearMesh(Mesh m)
        {
            // Clears the triangles before the vertices so the index data never refers to missing
            // vertices. The colours and all eight UV channels are cleared so that no stale
            // attributes of another length remain.
            m.triangles = null;
            m.vertices = null;
            m.colors32 = null;
            for (int i = 0; i < unityUVChannels; i++) {
                SetMeshUVChannel(m, i, null);
            }
        }

        static bool DoEdgesIntersectOnPlane(Edge e1, Edge e2, Vector3 planeNormal)
        {
            // bring points into plane space
            Vector3 up = MathHelpers.GetReferenceUpOnPlane(planeNormal);
            // The inverse of a LookAt along the plane normal maps world positions into a frame
            // whose z axis is the normal. Converting to Vector2 drops z, leaving coordinates
            // within the plane for the 2D segment test.
            var m = Matrix4x4.LookAt(Vector3.zero, planeNormal, up).inverse;
            Vector2 p0 = m * (Vector4)e1.v0.pos;
            Vector2 p1 = m * (Vector4)e1.v1.pos;
            Vector2 p2 = m * (Vector4)e2.v0.pos;
            Vector2 p3 = m * (Vector4)e2.v1.pos;
            // test intersections
            return MathHelpers.DoLineSegmentsIntersect(p0, p1, p2, p3);
        }
    }
}
