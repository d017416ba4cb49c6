/*
 * Repacks a mesh whose vertex buffer holds exactly a float3 position, float3 normal, float4
 * tangent, four-channel color and one float2 UV into a smaller interleaved buffer. Normal and
 * tangent become four SNorm8 or Float16 values, color becomes UNorm8, the UV becomes Float16, and
 * positions stay float32. CanSimplify gates the input layout; Simplify writes into a new mesh and
 * SimplifyInPlace overwrites the source, and both go through one converter. The converter reads
 * every source attribute first, then sets the new layout and index format, fills a native array of
 * a matching struct and uploads it with the original bounds.
 */
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;

namespace ZALVETIA.LosslessMeshSimplifier
{
    public static class VertexBufferSimplifier
    {
        public enum VertexBufferFormat {
            Pos32_Normal8_Tangent8_Color8_1UV16,
            Pos32_Normal16_Tangent16_Color8_1UV16
        }

        /// <summary>
        /// True only for a known format and an input that passes the five-attribute layout check.
        /// </summary>
        public static bool CanSimplify(Mesh meshIN, VertexBufferFormat format) => (format == VertexBufferFormat.Pos32_Normal8_Tangent8_Color8_1UV16 || format == VertexBufferFormat.Pos32_Normal16_Tangent16_Color8_1UV16) && CanSimplify_Pos32_Normal16_Tangent16_Color8_1UV16(meshIN);
        /// <summary>
        /// If the input fails the layout check, the converter logs an error and returns early, and
        /// this returns a mesh with no data.
        /// </summary>
        public static Mesh Simplify(Mesh meshIN, VertexBufferFormat format) {
            Mesh ret = new Mesh();
            switch (format)
            {
                case VertexBufferFormat.Pos32_Normal8_Tangent8_Color8_1UV16:   Simplify_Pos32_Color8_NormalX_TangentX_1UV16(meshIN, ret, true);  break;
                case VertexBufferFormat.Pos32_Normal16_Tangent16_Color8_1UV16: Simplify_Pos32_Color8_NormalX_TangentX_1UV16(meshIN, ret, false);  break;
            }
            return ret;
        }
        /// <summary>
        /// Returns false for an unsupported layout, before anything in the mesh is changed.
        /// </summary>
        public static bool SimplifyInPlace(Mesh mesh, VertexBufferFormat format){
            switch (format)
            {
                case VertexBufferFormat.Pos32_Normal8_Tangent8_Color8_1UV16:   return Simplify_Pos32_Color8_NormalX_TangentX_1UV16(mesh, mesh, true); 
                case VertexBufferFormat.Pos32_Normal16_Tangent16_Color8_1UV16: return Simplify_Pos32_Color8_NormalX_TangentX_1UV16(mesh, mesh, false);
            }
            return false;
        }


        #region Pos32_Normal16_Tangent16_Color8_1UV16

        static public bool CanSimplify_Pos32_Normal16_Tangent16_Color8_1UV16(Mesh meshIN){

            // Exactly five attributes are accepted, and indices 0 to 4 must hold position, normal,
            // tangent, color and UV in that order.
            if(meshIN.vertexAttributeCount != 5)
                return false;
            
            // Position: float32 x 3
            var attr0 = meshIN.GetVertexAttribute(0);
            if(attr0.attribute != VertexAttribute.Position || attr0.format != VertexAttributeFormat.Float32 || attr0.dimension != 3)
                return false;

            // Normal: float32 x 3
            var attr1 = meshIN.GetVertexAttribute(1);
            if(attr1.attribute != VertexAttribute.Normal || (attr1.format != VertexAttributeFormat.Float32 || attr1.dimension != 3))
                return false;

            // Tangent: float32 x 4
            var attr2 = meshIN.GetVertexAttribute(2);
            if(attr2.attribute != VertexAttribute.Tangent || attr2.format != VertexAttributeFormat.Float32 || attr2.dimension != 4)
                return false;

            // Color: byte x 4 or float32 x 4
            var attr3 = meshIN.GetVertexAttribute(3);
            if(attr3.attribute != VertexAttribute.Color || ((attr3.format != VertexAttributeFormat.UNorm8 && attr3.format != VertexAttributeFormat.Float32) || attr3.dimension != 4))
                return false;

            // UV: float32 x 2
            var attr4 = meshIN.GetVertexAttribute(4);
            // Any single channel from TexCoord0 to TexCoord7 is accepted, and the converter keeps
            // that channel.
            if((int)attr4.attribute < (int)VertexAttribute.TexCoord0 || 
                   (int)attr4.attribute > (int)VertexAttribute.TexCoord7  || 
                   attr4.format != VertexAttributeFormat.Float32 || 
                   attr4.dimension != 2)
                return false;


            return true;
        }


        static public bool Simplify_Pos32_Color8_NormalX_TangentX_1UV16(Mesh meshIN, Mesh meshOUT, bool normalTangent8Bit){
            if(!CanSimplify_Pos32_Normal16_Tangent16_Color8_1UV16(meshIN)) {
                Debug.LogError("Input Mesh has unsupported vertex buffer format: " + meshIN.name, meshIN);
                return false;
            }
            var uvChAttr = meshIN.GetVertexAttribute(4);
            // Channel number from the enum offset; for example, TexCoord2 gives 2, so the output
            // UV stays in the same slot.
            int uvCh = (int)uvChAttr.attribute - (int)VertexAttribute.TexCoord0;
            // Normal and tangent use four components because Unity needs each attribute size to be
            // a multiple of 4 bytes, and normals get W = 0. The order and sizes mirror the packed
            // structs below: 36 bytes per vertex with Float16 and 28 with SNorm8.
            var attr = new[] {
                new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float32, 3), // Pos 
                new VertexAttributeDescriptor(VertexAttribute.Normal,       normalTangent8Bit ? VertexAttributeFormat.SNorm8 : VertexAttributeFormat.Float16, 4), // normal
                new VertexAttributeDescriptor(VertexAttribute.Tangent,      normalTangent8Bit ? VertexAttributeFormat.SNorm8 : VertexAttributeFormat.Float16, 4), // tangent
                new VertexAttributeDescriptor(VertexAttribute.Color,        VertexAttributeFormat.UNorm8,    4), // color8
                new VertexAttributeDescriptor(VertexAttribute.TexCoord0+uvCh, VertexAttributeFormat.Float16,  2) // first uv
            };

            // All source data is copied out before SetVertexBufferParams, because in-place
            // conversion changes the layout of this same mesh.
            var vertCount = meshIN.vertexCount;
            var vertsIN = meshIN.vertices;
            var normalsIN = meshIN.normals;
            var tangentsIN = meshIN.tangents;
            var uvsIN = new System.Collections.Generic.List<Vector2>(vertCount);
            meshIN.GetUVs(uvCh, uvsIN);
            var colorsIN = meshIN.colors;
            var colors32IN = meshIN.colors32;
            var hasColors32 = colors32IN != null;
            var submeshCount = meshIN.subMeshCount;

            meshOUT.SetVertexBufferParams(vertCount, attr);
            // Example: 65536 vertices gives UInt32, while 65535 keeps UInt16.
            var outIndexFormat = meshIN.vertexCount > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16;
            if(meshIN == meshOUT){ 
                if(outIndexFormat != meshIN.indexFormat){
                    // Indices are read into arrays before indexFormat changes, then written back
                    // per submesh with their original topology.
                    var indices = new int[submeshCount][];
                    for(int submesh = 0; submesh < submeshCount; submesh++){
                        indices[submesh] = meshIN.GetIndices(submesh);
                    }
                    meshOUT.indexFormat = outIndexFormat;
                    for(int submesh = 0; submesh < submeshCount; submesh++){
                        meshOUT.SetIndices(indices[submesh], meshIN.GetTopology(submesh), submesh);
                    }
                }
            }else{
                // A separate output mesh gets each submesh's indices and topology copied over.
                meshOUT.indexFormat = outIndexFormat;
                for(int submesh = 0; submesh < submeshCount; submesh++){
                    meshOUT.SetIndices(meshIN.GetIndices(submesh), meshIN.GetTopology(submesh), submesh);
                }
            }

            if(normalTangent8Bit){
                // Zero-filled temporary buffer; each vertex is built from the copied arrays, with
                // normal and tangent components mapped to -127..127.
                var vertBuffer = new NativeArray<Vertex_Pos32_Normal8_Tangent8_Color8_1UV16>(vertCount, Allocator.Temp, NativeArrayOptions.ClearMemory);
                for(int vertexID = 0; vertexID < vertCount; vertexID++){
                    vertBuffer[vertexID] = new Vertex_Pos32_Normal8_Tangent8_Color8_1UV16{
                        pos = vertsIN[vertexID],
                        normalX   = DirectionFloat32ToSByte(normalsIN[vertexID].x), normalY  = DirectionFloat32ToSByte(normalsIN[vertexID].y), normalZ = DirectionFloat32ToSByte(normalsIN[vertexID].z), normalW  = 0,
                        tangentX  = DirectionFloat32ToSByte(tangentsIN[vertexID].x),  tangentY = DirectionFloat32ToSByte(tangentsIN[vertexID].y), tangentZ = DirectionFloat32ToSByte(tangentsIN[vertexID].z), tangentW = DirectionFloat32ToSByte(tangentsIN[vertexID].w),
                        colorR    = hasColors32 ? ColorFloat32ToByte(colorsIN[vertexID].r) : colors32IN[vertexID].r, colorG = hasColors32 ? ColorFloat32ToByte(colorsIN[vertexID].g) : colors32IN[vertexID].g, colorB = hasColors32 ? ColorFloat32ToByte(colorsIN[vertexID].b) : colors32IN[vertexID].b, colorA = hasColors32 ? ColorFloat32ToByte(colorsIN[vertexID].a) : colors32IN[vertexID].a,
                        UV0_X = Mathf.FloatToHalf(uvsIN[vertexID].x), UV0_Y = Mathf.FloatToHalf(uvsIN[vertexID].y)
                    };
                }
                // DontRecalculateBounds skips the bounds pass; bounds are copied from the input
                // afterwards.
                meshOUT.SetVertexBufferData(vertBuffer, 0, 0, vertCount, 0, MeshUpdateFlags.DontRecalculateBounds);
            }else{
                var vertBuffer = new NativeArray<Vertex_Pos32_Normal16_Tangent16_Color8_1UV16>(vertCount, Allocator.Temp, NativeArrayOptions.ClearMemory);
                for(int vertexID = 0; vertexID < vertCount; vertexID++){
                    // Normal and tangent components become half floats through Mathf.FloatToHalf,
                    // keeping more precision than the 8-bit path.
                    vertBuffer[vertexID] = new Vertex_Pos32_Normal16_Tangent16_Color8_1UV16{
                        pos = vertsIN[vertexID],
                        normalX   = Mathf.FloatToHalf(normalsIN[vertexID].x), normalY  = Mathf.FloatToHalf(normalsIN[vertexID].y), normalZ = Mathf.FloatToHalf(normalsIN[vertexID].z), normalW  = 0,
                        tangentX  = Mathf.FloatToHalf(tangentsIN[vertexID].x),  tangentY = Mathf.FloatToHalf(tangentsIN[vertexID].y), tangentZ = Mathf.FloatToHalf(tangentsIN[vertexID].z), tangentW = Mathf.FloatToHalf(tangentsIN[vertexID].w),
                        colorR    = hasColors32 ? ColorFloat32ToByte(colorsIN[vertexID].r) : colors32IN[vertexID].r, colorG = hasColors32 ? ColorFloat32ToByte(colorsIN[vertexID].g) : colors32IN[vertexID].g, colorB = hasColors32 ? ColorFloat32ToByte(colorsIN[vertexID].b) : colors32IN[vertexID].b, colorA = hasColors32 ? ColorFloat32ToByte(colorsIN[vertexID].a) : colors32IN[vertexID].a,
                        UV0_X = Mathf.FloatToHalf(uvsIN[vertexID].x), UV0_Y = Mathf.FloatToHalf(uvsIN[vertexID].y)
                    };
                }
                meshOUT.SetVertexBufferData(vertBuffer, 0, 0, vertCount, 0, MeshUpdateFlags.DontRecalculateBounds);
            }
            // Positions are unchanged, so the source bounds still enclose the mesh.
            meshOUT.bounds = meshIN.bounds;
            return true;
        }

        #endregion
        
        #region Utils 

        static byte  ColorFloat32ToByte(float c){
            // Scales 0..1 to 0..255 with rounding and clamping; for example, 1.2 gives 306, which
            // is clamped to 255.
            return (byte)Mathf.Clamp(Mathf.RoundToInt(c * 255f), 0, 255);
        }
        static sbyte DirectionFloat32ToSByte(float d){
            // Scales -1..1 to -127..127 and never produces -128; for example, -1 gives -127 and
            // 0.5 gives 64.
            return (sbyte)Mathf.Clamp(Mathf.RoundToInt(d * 127f), -127, 127);
        }
        #endregion

        /// <summary>
        /// Field order and sizes must mirror the attr array: a 12-byte float3 position, 8 bytes
        /// each for the half normal and tangent, 4 bytes of color and 4 bytes of half UV.
        /// </summary>
        private struct Vertex_Pos32_Normal16_Tangent16_Color8_1UV16 {
            public float3 pos;
            public ushort normalX, normalY, normalZ, normalW;
            public ushort tangentX, tangentY, tangentZ, tangentW;
            public byte colorR, colorG, colorB, colorA;
            public ushort UV0_X, UV0_Y;
        }

        /// <summary>
        /// Same layout with sbyte normal and tangent, matching SNorm8 x4.
        /// </summary>
        private struct Vertex_Pos32_Normal8_Tangent8_Color8_1UV16 {
            public float3 pos;
            public sbyte normalX, normalY, normalZ, normalW;
            public sbyte tangentX, tangentY, tangentZ, tangentW;
            public byte colorR, colorG, colorB, colorA;
            public ushort UV0_X, UV0_Y;
        }
    }
}
