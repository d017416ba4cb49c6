using System;
using UnityEngine;

/// <summary>
/// A ray cast straight down from a point local to the character.
/// </summary>
[Serializable]
public class ProjectAgentRaySetting
{
    [SerializeField] private Vector3 _castPositionLocal;
    [SerializeField] private float _castRayLength;

    public Vector3 CastPositionLocal => _castPositionLocal;
    public float CastRayLength => _castRayLength;

    public ProjectAgentRaySetting(Vector3 castPositionLocal, float castRayLength)
    {
        _castPositionLocal = castPositionLocal;
        _castRayLength = castRayLength;
    }
}
