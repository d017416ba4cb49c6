/*
 * Keeps this object's transform registered in a named transform registry for as long as the
 * component is enabled.
 */
using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;

public class TransformRegistrar : InitializationBehaviour
{
    [Injected] private RegistryComponent<Transform> registry;
    [SerializeField] private string registryName;
    
    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(base.AwakeEx(), GetService(out registry, registryName));
    }
    
    protected override void OnEnableEx()
    {
        base.OnEnableEx();
        // AddDistinct keeps repeated enables from registering the same transform twice.
        registry.AddDistinct(transform);
    }
    
    protected override void OnDisableEx()
    {
        base.OnDisableEx();
        registry.Remove(transform);
    }
}
