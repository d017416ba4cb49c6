/*
 * CreateInstance instantiates prefabToInstantiate under InstantiateParent, always activated, and
 * pushes the element into the instance's RootBinding<T>, which the prefab must carry.
 */
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.UI;

public abstract class AListCreator<T> : InitializationBehaviour, IListCreator
{

    public abstract int InstanceCount { get; }

    /// <summary>
    /// Falls back to this component's own transform when no parent is assigned.
    /// </summary>
    protected Transform InstantiateParent => instantiateParent == null ? transform : instantiateParent;
    [SerializeField] Transform instantiateParent;
    [SerializeField] protected GameObject prefabToInstantiate;

    protected virtual GameObject CreateInstance(T element)
    {
        GameObject instance = GameObjectHelper.Instantiate(prefabToInstantiate, InstantiateParent, null, null, null, null, ActivationType.AlwaysActivate);
        instance.GetComponent<RootBinding<T>>().SetImmediate(element);
        return instance;
    }
}
