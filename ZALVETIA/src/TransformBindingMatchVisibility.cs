/*
 * Shows the object when two Transform bindings, looked up by name during initialization, refer to
 * the same Transform.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZALVETIA.Essentials;

public class TransformBindingMatchVisibility : Visibility {

	[Injected]
	IBinding<Transform> selfBinding;

	[SerializeField]
	string selfBindingName;

	[Injected]
	IBinding<Transform> targetBinding;

	[SerializeField]
	string targetBindingName;

	[SerializeField]
	bool visibilityWhenTargetNotBound;

	protected override IEnumerable AwakeEx() {
		// The base initialization and both binding lookups run together, and awaking completes
		// only after all three finish.
		yield return WaitAll(
			base.AwakeEx(),
			this.GetService(out selfBinding, selfBindingName, false, true, true), 
			this.GetService(out targetBinding, targetBindingName, false, true, true)
		);
	}
	protected override void OnServiceChanged() {
		base.OnServiceChanged();

		if(!selfBinding.IsBound && !targetBinding.IsBound) {
			SetVisible(invert);
			return;
		}

		// With only the target unbound and the flag set, this passes !invert. Without the flag, it
		// falls through to the comparison below.
		if(!targetBinding.IsBound && visibilityWhenTargetNotBound) {
			SetVisible(!invert);
			return;
		}

		// Transforms are compared as Unity objects, so this is true only for the same instance.
		SetVisible(EqualityComparer<Transform>.Default.Equals(selfBinding.Data, targetBinding.Data));
	}
}
