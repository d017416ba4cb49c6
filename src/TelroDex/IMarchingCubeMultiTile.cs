/*
 * Contract exposing a tile's sizes, two type strings, and a 3D grid of string lists built for a
 * rotation and mirror flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelroDex
{
    public interface IMarchingCubeMultiTile
    {
        Vector3Int TileSize();
        Vector3Int Dimensions();
        List<string>[,,] CreateVertices(int rotation, bool isMirrored);
        string EmptyType();
        string DioramaFaceType();
    }
}
