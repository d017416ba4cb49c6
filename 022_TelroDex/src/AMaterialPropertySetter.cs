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
        yield return WaitAll(base.AwakeEx(),
            GetService(out materialProvider, materialProviderName));
    }

    protected Material GetMaterial(int idx)
    {
        return materialProvider.GetMaterial(idx);
    }
}
