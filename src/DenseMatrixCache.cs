/*
 * Pools MathNet single-precision dense matrices by shape so they can be reused instead of
 * allocated. GetFromCache hands out a stored matrix of the requested rows and columns, or a new
 * one if none is free. ReturnToCache zeroes a matrix and stores it for later requests of that
 * shape.
 */
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra.Single;
using UnityEngine;

public static class DenseMatrixCache
{
    /// <summary>
    /// Static state shared by every caller; each list is used as a stack.
    /// </summary>
    private static Dictionary<Vector2Int, List<DenseMatrix>> cache = new Dictionary<Vector2Int, List<DenseMatrix>>();


    public static DenseMatrix GetFromCache(int rows, int columns)
    {
        Vector2Int vector = new Vector2Int(rows, columns);

        if (!cache.TryGetValue(vector, out var matricesList))
        {
            matricesList = new List<DenseMatrix>();
            cache[vector] = matricesList;
        }

        if (matricesList.Count == 0)
            return new DenseMatrix(rows, columns);

        var outMatrix = matricesList[matricesList.Count - 1];
        matricesList.RemoveAt(matricesList.Count - 1);

        return outMatrix;
    }

    public static void ReturnToCache(DenseMatrix denseMatrix)
    {
        Vector2Int vector = new Vector2Int(denseMatrix.RowCount, denseMatrix.ColumnCount);

        if (!cache.TryGetValue(vector, out var matricesList))
        {
            matricesList = new List<DenseMatrix>();
            cache[vector] = matricesList;
        }

        matricesList.Add(denseMatrix);

        // Because stored matrices are cleared, a matrix from either path of GetFromCache starts
        // all zero.
        denseMatrix.Clear();
    }
}
