/*
 * Describes a placed brick by its grid position, rotation, brick and color ids, and two flags.
 */
using UnityEngine;

public interface IBrick
{
    bool IsAnchor { get; }

    Vector3Int ConstructionSpotSpacePosition { get; }

    int ConstructionSpotSpaceRotation { get; }

    string LegoBrickId { get; }

    int LegoColorId { get; }

    bool IsCompositeBrick { get; }
}
