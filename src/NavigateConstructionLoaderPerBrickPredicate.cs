/*
 * Accepts a brick only if all eight corners of its local bounds lie inside instantiationBoundsLS
 * slightly enlarged. The corners are first placed at the given world pose, then mapped into this
 * transform's local space. The static corner arrays are scratch buffers reused on every call.
 */
using ZALVETIA.Essentials.Math;
using TelroDex;
using UnityEngine;
using UnityEngine.Serialization;

public class NavigateConstructionLoaderPerBrickPredicate : MonoBehaviour
{
    const float Epsilon = 0.01f;
    static Vector3[] BoxCornersHelper = new Vector3[8];
    static Vector3[] BrickCornersHelper = new Vector3[8];

    [SerializeField, FormerlySerializedAs("instantiationBounds")]
    BoundsInt instantiationBoundsLS = new BoundsInt();
    
    public bool Predicate(BrickConfiguration brickConfig, Vector3 worldPosition, Quaternion worldRotation)
    {
        Matrix4x4 brickLocalToWorld = Matrix4x4.TRS(worldPosition, worldRotation, Vector3.one);
        BoundsHelper.GetCorners(brickConfig.LocalBounds, ref BrickCornersHelper);
        TransformCorners(brickLocalToWorld, BrickCornersHelper);
        TransformCorners(transform.worldToLocalMatrix, BrickCornersHelper);
        
        // Growing the size by 0.01 widens each side by 0.005, so a corner lying on a face but
        // pushed slightly outside by float error still passes.
        Bounds bounds = new Bounds(instantiationBoundsLS.center, (Vector3) instantiationBoundsLS.size);
        bounds.size += new Vector3(Epsilon, Epsilon, Epsilon);

        for (int i = 0; i < 8; i++)
        {
            if (!bounds.Contains(BrickCornersHelper[i]))
            {
                return false;
            }
        }

        return true;
    }

    void TransformCorners(Matrix4x4 mat, Vector3[] corners)
    {
        for (int i = 0; i < 8; i++)
        {
            // A w of 1 treats each corner as a point, so the matrix's translation is applied.
            corners[i] = mat * corners[i].ToVector4(1);
        }
    }
    
    void OnDrawGizmosSelected()
    {
        BoundsHelper.GetCorners(instantiationBoundsLS, ref BoxCornersHelper);
        TransformCorners(transform.localToWorldMatrix, BoxCornersHelper);
    }
}
