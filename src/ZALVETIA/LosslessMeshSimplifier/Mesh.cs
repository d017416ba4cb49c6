/*
 * Mesh topology model for the simplifier. Vertices carry their attributes plus adjacency lists of
 * edges and triangle nodes. Edges are undirected pairs compared by remappedIndex, and triangles
 * hold three vertex references in winding order with a submesh id. Triangles are referenced
 * through LinkedListNode, so a vertex can point at a triangle held in a linked list and drop it
 * with RemoveTriangle. remappedIndex must be assigned before edges are hashed, compared or
 * removed: every vertex starts at -1, and edges between unassigned vertices all compare equal.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZALVETIA.LosslessMeshSimplifier
{
    public struct Edge {
        public Vertex v0 {get;private set;}
        public Vertex v1 {get;private set;}

        public Edge(Vertex v0, Vertex v1){
            this.v0 = v0;
            this.v1 = v1;
        }

        public Vector3 center => (v0.pos + v1.pos) * 0.5f;
        public float radius => dir.magnitude * 0.5f;
        public Vector3 dir => v1.pos - v0.pos;

        /// <summary>
        /// XOR is order-independent, so swapping v0 and v1 gives the same hash, in line with the
        /// undirected Equals.
        /// </summary>
        public override int GetHashCode(){
            return v0.remappedIndex ^ v1.remappedIndex ^ v0.pos.GetHashCode() ^ v1.pos.GetHashCode();
        }
        
        public override bool Equals(object obj)
        {
            Edge e1 = (Edge)obj;
            return (v0.remappedIndex == e1.v0.remappedIndex && v1.remappedIndex == e1.v1.remappedIndex) || (v0.remappedIndex == e1.v1.remappedIndex && v1.remappedIndex == e1.v0.remappedIndex);
        }

        public bool SharesSameVertex(Edge e) => HasVertex(e.v0) || HasVertex(e.v1);

        public bool HasVertex(Vertex v) => v0.remappedIndex == v.remappedIndex || v1.remappedIndex == v.remappedIndex;
    }

    public class VertexData
    {
        public Vector3 pos;
        public Vector3 normal;
        public Color col;
        public Color32 col32;
        public Vector2[] uv;
        public Vector4 tangents;

        public override int GetHashCode(){
            // XOR of every attribute plus each UV channel; uv must not be null.
            int ret = pos.GetHashCode() ^ normal.GetHashCode() ^ col.GetHashCode()
                                ^ col32.GetHashCode() ^ tangents.GetHashCode();
            for(int uvIndex = 0; uvIndex < uv.Length;++uvIndex)
                ret = ret ^ uv[uvIndex].GetHashCode();
            return ret;
        }

        public override bool Equals(object obj)
        {
            var other = obj as VertexData;
            if(other == null)
                return false;
            // Position and normal must match exactly here, although DoAttributesMatch alone would
            // accept normals that differ by up to 0.001 after normalizing.
            return pos == other.pos && normal == other.normal && DoAttributesMatch(other);
        }

        public bool DoUVsMatch(VertexData otherVertex){
            // Walks this vertex's channels, so otherVertex needs at least as many.
            for(int i = 0; i < uv.Length;i++)
                if(uv[i] != otherVertex.uv[i])
                    return false;
            return true;
        }

        public bool DoAttributesMatch(VertexData v){
            if((normal.normalized - v.normal.normalized).magnitude > 0.001f)
                return false;
            return DoesColorMatch(v) && DoUVsMatch(v) && tangents == v.tangents;
        }

        public bool DoesColorMatch(VertexData v) =>
            col == v.col && col32.r == v.col32.r && col32.g == v.col32.g && col32.b == v.col32.b && col32.a == v.col32.a;
    }

    public class Vertex : VertexData
    {
        /// <summary>
        /// AddEdge stores each edge with v0 set to this vertex.
        /// </summary>
        public List<Edge> edges;
        public List<LinkedListNode<Triangle>> triangles;

        public void AssertValidIndex(){
            var idx = remappedIndex;
        }

        public int newIndex = -1, oldIndex = -1, remappedIndex = -1;

        public Vertex(Vector3 pos){
            this.pos = pos;
            edges = new List<Edge>();
            triangles = new List<LinkedListNode<Triangle>>();
        }

        public Vector3 surfaceNormal {
            get {
                // Each triangle normal is unit length, so triangles count equally regardless of
                // area; with no triangles the zero sum normalizes to zero.
                var ret = Vector3.zero;
                foreach(var t in triangles){
                    ret += t.Value.normal;
                }
                return ret.normalized;
            }
        }

         public Vertex GetEdgeVertex(int edgeIndex){
            // The index wraps around the edge count, so one past the end returns edge 0; an empty
            // list throws on the modulo.
            var e = edges[edgeIndex%edges.Count];
            if(e.v0 != this)
                return e.v0;
            return e.v1;
        }

        /// <summary>
        /// Get Index of the Edge that points to a Vertex that is the closest to this vertex
        /// </summary> 
        public int GetClosestEdgeIndex(){
            // Requires at least one edge; on ties the lowest index is kept.
            var ret = 0;
            float minDist = Vector3.Distance(pos, GetEdgeVertex(ret).pos);

            for(int i = 1; i < edges.Count; ++i){
                var dist = Vector3.Distance(pos, GetEdgeVertex(i).pos);
                if( dist < minDist){
                    ret = i;
                    minDist = dist;
                }
            }

            return ret;
        }

        public void RemoveEdge(Edge e){
            for(int i = 0; i < edges.Count; ++i){
                // Matches in either direction by remappedIndex and removes only the first match.
                if(e.Equals(edges[i])){
                    edges.RemoveAt(i);
                    return;
                }
            }
            throw new System.Exception("RemoveEdge: Edge not found");
        }

        public void AddEdge(Edge e){
            // Compares by reference and flips the edge when needed, so this vertex is always v0 in
            // the stored edge.
            if(e.v0 == this){
                edges.Add(e);
            }else if(e.v1 == this){
                edges.Add(new Edge(e.v1, e.v0));
            }
            else
                throw new System.Exception("Can not add edge that does not belong to this vertex");
        }

        public void RemoveTriangle(LinkedListNode<Triangle> t){
            // Compares node references and removes every occurrence of that exact node.
            triangles.RemoveAll(x => x == t);
        }

        public Vector3 AverageTriangleNormal(){
            var ret = Vector3.zero;
            foreach(var t in triangles){
                ret += t.Value.normal;
            }
            return ret.normalized;
        }

        public bool HasEdge(Edge edge) => edges.Any(e => e.Equals(edge));
    }

    public class Triangle
    {
        public Vertex[] v;
        public int subMesh;

        /// <summary>
        /// Direction follows the winding order v0, v1, v2; a degenerate triangle gives the zero
        /// vector.
        /// </summary>
        public Vector3 normal => Vector3.Cross(v[1].pos - v[0].pos, v[2].pos - v[0].pos).normalized;

        public Triangle(Vertex v0, Vertex v1, Vertex v2, int subMesh){
            v = new Vertex[3];
            v[0] = v0;
            v[1] = v1;
            v[2] = v2;
            this.subMesh = subMesh;
        }

        public Edge GetEdge(int idx){
            // Edge 0 is v0-v1, edge 1 is v1-v2 and edge 2 is v2-v0; idx wraps modulo 3.
            return new Edge(v[idx%3], v[(idx+1)%3]);
        }

        public bool HasEdge(Edge e){
            for(int i = 0; i < 3; ++i){
                if(GetEdge(i).Equals(e))
                    return true;
            }
            return false;
        }

        public Vertex GetVertexNotOnEdge(Edge e){
            for(int i = 0; i < 3; ++i){
                // Returns the first of the three vertices whose remappedIndex the edge does not
                // contain.
                if(!e.HasVertex(v[i])){
                    return v[i];
                }
            }
            throw new System.Exception("GetVertexNotOnEdge: e is not on triangle");
        }

        public int GetVertexIndex(Vertex w){
            for(int i = 0; i < 3; ++i){
                if(v[i] == w){
                    return i;
                }
            }
            throw new System.Exception("GetVertexNotOnEdge: e is not on triangle");
        }

        public Matrix4x4 GetUVGradient(int uvCh){
            // m takes the UV deltas as columns, and X takes the position deltas plus the face
            // normal as columns. m * X^-1 therefore sends x0 to u0, x1 to u1 and the normal to
            // zero, so rows 0 and 1 hold the gradients of U and V over position within the
            // triangle plane. A degenerate triangle makes X singular.
            Vector2 u0 = v[1].uv[uvCh] - v[0].uv[uvCh], u1 = v[2].uv[uvCh] - v[0].uv[uvCh];
            Vector3 x0 = v[1].pos - v[0].pos,           x1 = v[2].pos - v[0].pos;
            var m = new Matrix4x4(u0, u1, Vector4.zero, Vector4.zero);
            var X = new Matrix4x4(x0, x1, Vector3.Cross(x0, x1), new Vector4(0, 0, 0, 1));
            X = X.inverse;
            return m * X;
        }
    }
}
