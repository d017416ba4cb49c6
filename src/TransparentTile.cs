/*
 * A tile keeps its mesh yaw and ground-plane position and adds itself to Registry<TransparentTile>
 * while enabled. MarchingTileVariation pairs a prefab with a probability. Disabling the tile
 * clears the initialized flag, so Initialize reads the mesh again after the tile is re-enabled.
 */
using System;
using System.Collections;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;
using UnityEngine;

[Serializable]
public class MarchingTileVariation
{
    [SerializeField] public GameObject variation;
    [SerializeField] public float probability;
}

public class TransparentTile : InitializationBehaviour
{
    private float _angle;

    protected Transform _meshTransform;

    public float angle
    {
        get => _angle;
        set
        {
            // Setting the same value skips the write. A new value replaces the mesh's world
            // rotation with a pure Y rotation, which drops any X or Z tilt.
            if (value != _angle)
            {
                _angle = value;
                _meshTransform.rotation = Quaternion.Euler(0, _angle, 0);
            }
        }
    }

    public Vector2 position2D { get; private set; }

    protected override IEnumerable AwakeEx()
    {
        // The mesh is taken to be the first child. AwakeEx must run before angle is set or
        // Initialize is called.
        _meshTransform = transform.GetChild(0);
        return base.AwakeEx();
    }

    private bool _initialized;

    public bool Initialized => _initialized;

    public void Initialize()
    {
        if (_initialized)
        {
            return;
        }
        // Writes _angle directly rather than through the setter, so the mesh rotation is read here
        // but not rewritten.
        _angle = _meshTransform.rotation.eulerAngles.y;
        position2D = _meshTransform.position.XZ();
        _initialized = true;
    }

    protected override void OnEnableEx()
    {
        base.OnEnableEx();
        // AddDistinct keeps a repeated enable from listing the tile twice.
        Registry<TransparentTile>.AddDistinct(this);
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();
        Registry<TransparentTile>.Remove(this);
        _initialized = false;
    }
}
