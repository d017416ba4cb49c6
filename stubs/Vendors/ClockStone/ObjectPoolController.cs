// Stand-in for the ClockStone Audio Toolkit's object pool (ObjectPoolController). No pooling:
// every instantiate makes a fresh copy and every destroy destroys it.
using UnityEngine;

public static class ObjectPoolController
{
    public static GameObject Instantiate(GameObject prefab)
    {
        return Object.Instantiate(prefab);
    }

    /// <summary>
    /// True: the instance was destroyed (false would mean it went back to the pool).
    /// </summary>
    public static bool Destroy(GameObject obj)
    {
        Object.Destroy(obj);
        return true;
    }

    public static void DestroyImmediate(GameObject obj)
    {
        Object.DestroyImmediate(obj);
    }

    /// <summary>
    /// Keeps the instance from going back to the pool; without a pool there is nothing to do.
    /// </summary>
    public static void DiscardInstance(GameObject obj)
    {
    }

    /// <summary>
    /// Would fill the pool with a ready instance; without a pool nothing is made ahead.
    /// </summary>
    public static void Preload(GameObject prefab)
    {
    }

    /// <summary>
    /// Returns an instance of the prefab that the pool may reuse; here a fresh inactive copy.
    /// </summary>
    public static GameObject MakePoolable(GameObject prefab)
    {
        GameObject instance = Object.Instantiate(prefab);
        instance.SetActive(false);
        return instance;
    }
}
