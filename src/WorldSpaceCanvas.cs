/*
 * Keeps a world-space UI panel facing the main camera and sized by its depth from it, so it looks
 * roughly constant on screen. Start gives every child graphic one depth-ignoring material, and
 * LateUpdate reorients and rescales after other movement each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class WorldSpaceCanvas : MonoBehaviour
{
    public float scale = 1f;

    Transform tr;
    Material _material;
    /// <summary>
    /// Built lazily on first use, then shared by every child graphic of this component.
    /// </summary>
    Material material
    {
        get
        {
            if (_material == null) {
                _material = new Material(Graphic.defaultGraphicMaterial);
                // The panel draws over scene geometry regardless of depth.
                _material.SetInt("unity_GUIZTestMode", (int)UnityEngine.Rendering.CompareFunction.Always);
            }
            return _material;
        }
    }

    void Awake()
    {
        tr = GetComponent<Transform>();
    }

    void Start()
    {
        SetMaterial();
    }

    void LateUpdate()
    {
        UpdateTransform(Camera.main);
    }

    void SetMaterial()
    {
        // Graphics added after Start keep their own material.
        var gs = GetComponentsInChildren<Graphic>();
        foreach (var g in gs)
        {
            g.material = material;
        }
    }

    void UpdateTransform(Camera cam)
    {
        // With no camera tagged MainCamera, the transform stays unchanged.
        if (cam == null)
            return;

        var camTr = cam.GetComponent<Transform>();
        tr.rotation = camTr.rotation;
        // Depth along the camera's view axis keeps the on-screen size steady; scale 0.01 at depth
        // 5 gives localScale 0.05.
        var scale = this.scale * Vector3.Dot(tr.position - camTr.position, camTr.forward);
        tr.localScale = new Vector3(scale, scale, scale);
    }
}
