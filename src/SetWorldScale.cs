/*
 * Gives the object a fixed world scale whatever its parent's scale is. On enable, which also
 * happens in the editor, it divides the wanted world scale by the parent's lossy scale rotated
 * into local axes. For example, a parent scale of 2 and a world scale of 1 give a local scale of
 * 0.5.
 */
using UnityEngine;

[ExecuteAlways]
public class SetWorldScale : MonoBehaviour
{
    [SerializeField]
    private Vector3 worldScale = Vector3.one;

    void OnEnable()
    {
        _ResetScale();
    }

    private void _ResetScale()
    {
        // Needs a parent, since transform.parent is read without a check.
        var parentScale_LS = transform.localRotation * transform.parent.lossyScale;

        // An axis where the parent scale is zero gets 0 rather than a division by zero.
        transform.localScale = new Vector3(
            parentScale_LS.x == 0 ? 0 : worldScale.x / parentScale_LS.x,
            parentScale_LS.y == 0 ? 0 : worldScale.y / parentScale_LS.y,
            parentScale_LS.z == 0 ? 0 : worldScale.z / parentScale_LS.z
        );
    }
}
