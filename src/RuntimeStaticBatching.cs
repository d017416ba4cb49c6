/*
 * Combines every mesh-rendering object under a chosen root into static batches once, either at
 * Start or through the cheat GUI. It then logs the mesh count and the elapsed real time.
 */
using ZALVETIA.Essentials.CheatGui;
using ZALVETIA.Essentials;
using System.Linq;
using UnityEngine;

public class RuntimeStaticBatching : InitializationBehaviour
{
    public bool batchAtStart = true;
    public bool IsBatched { get; private set; } = false;
    public Transform parentObject;
    public bool useOwnParent;

    void Start()
    {
        if (batchAtStart) DoStaticBatching();
    }

    /// <summary>
    /// An explicit parentObject wins; otherwise this transform is used, or its parent when
    /// useOwnParent is set.
    /// </summary>
    private Transform GetParent()
    {
        if (parentObject)
        {
            return parentObject;
        }
        if (!useOwnParent)
        {
            return transform;
        }
        return transform.parent;
    }

    [CheatGuiInvokable(true, true)]
    public void DoStaticBatching()
    {
        if(IsBatched)
        {
            return;
        }
        // The flag is set before the work, so repeated calls return early even if Combine throws.
        IsBatched = true;
        double realStart = Time.realtimeSinceStartup;
        Transform parent = GetParent();
        GameObject[] tiles = GetAllTiles(parent);
        StaticBatchingUtility.Combine(tiles, parent.gameObject);
        var diff = (float)(Time.realtimeSinceStartup - realStart);
        Debug.Log(string.Format("combined {0} meshes on {1} in {2} seconds", tiles.Length, parent.name, diff));
    }

    private GameObject[] GetAllTiles(Transform parent)
    {
        // With default arguments GetComponentsInChildren includes the root itself but skips
        // inactive objects.
        return (from x in parent.GetComponentsInChildren<MeshRenderer>() select x.gameObject).ToArray<GameObject>();
    }
}
