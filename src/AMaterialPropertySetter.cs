using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;

/// <summary>
/// Base of components that write shader properties into a material of the material provider
/// (e.g. RendererMaterialInstanceHandler) found by name, at index materialIdx.
/// </summary>
public abstract class AMaterialPropertySetter : InitializationBehaviour
{
    [Injected] private IMaterialProvider materialProvider;
    [SerializeField] private string materialProviderName;

    [SerializeField] protected int materialIdx;

    protected override IEnumerable AwakeEx()
    {
        // The provider is also an IEnumerable<Material>: yielded, the coroutine would walk its
        // materials as a nested routine, so its start-up is awaited by its state instead.
        var provider = GetService(out materialProvider, materialProviderName);
        yield return base.AwakeEx();
        while (!provider.IsFinished())
            yield return null;
    }

    protected Material GetMaterial(int idx)
    {
        return materialProvider.GetMaterial(idx);
    }
}
