/*
 * Yields true when the source bool is true or the injected rotate-towards binding has a target
 * bound. Since OnlyValidWhenAllDependenciesBound is false, the value can be computed before every
 * dependency is bound.
 */
using System.Collections;
using TelroDex;
using ZALVETIA.Essentials;

public class NPCTimelinePausedBinding : BindingToBinding<bool, bool>
{
    [Injected]
    private RotateTowardsLookAtTargetRootBinding rotateTowardsLookAtTargetRootBinding;

    protected override bool OnlyValidWhenAllDependenciesBound => false;

    protected override IEnumerable AwakeEx()
    {
        yield return InitializationBehaviour.WaitAll(base.AwakeEx(), GetService(out rotateTowardsLookAtTargetRootBinding));
    }

    protected override bool GetData()
    {
        return Source.Data || rotateTowardsLookAtTargetRootBinding.IsBound;
    }
}
