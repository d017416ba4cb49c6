/*
 * Switches every IConstraint on this object to follow an injected integer binding, so that only
 * the source at that index carries weight. AwakeEx waits for the base setup and the named service
 * before it caches the constraints, and each later service change reapplies the weights.
 */
using System.Collections;
using System.Linq;
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.Animations;

[ExecuteAlways]
public class ConstraintsIndexWeightHandler : InitializationBehaviour
{
    [Injected]
    private IBinding<int> source;
    public string sourceName;

    private IConstraint[] constraints;
    
    public IConstraint[] Constraints => constraints;
    public bool Active => constraints.Length > 0 && constraints.Any(x => x.sourceCount > 0);

    protected override IEnumerable AwakeEx()
    {
        yield return InitializationBehaviour.WaitAll(base.AwakeEx(), GetService(out source, sourceName));
        
        constraints = GetComponents<IConstraint>();
    }

    protected override void OnServiceChanged()
    {
        base.OnServiceChanged();
        UpdateConstraints();
    }

    private void UpdateConstraints()
    {
        if (constraints.Length == 0)
            return;

        var index = source.Data;

        for (int i = 0; i < constraints.Length; i++)
        {
            var constraint = constraints[i];
            var sourceCount = constraint.sourceCount;
            // An index outside this constraint's sources turns the constraint off. With three
            // sources, index 2 keeps it active with weights 0, 0, 1, while 3 or -1 deactivates it
            // and zeroes every weight.
            constraint.constraintActive = index >= 0 && index < sourceCount;
            for(int j = 0; j < sourceCount; j++)
            {
                var constraintSource = constraint.GetSource(j);
                constraintSource.weight = j == index ? 1 : 0;
                constraint.SetSource(j, constraintSource);
            }
        }
    }
}
