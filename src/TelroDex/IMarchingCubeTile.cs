/*
 * Contract exposing a tile's name, size, two parse-name strings and a sequence of string-array
 * options.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelroDex
{
    public interface IMarchingCubeTile
    {
        string EmptyParseName();
        string DioramaFaceParseName();
        string Name();
        Vector3Int Size();
        IEnumerable<string[]> UpperVertexOptions();
    }
}
