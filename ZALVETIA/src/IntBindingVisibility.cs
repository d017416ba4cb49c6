/*
 * Sets visibility from an int binding: visible when the bound value appears in visibleOn.
 */
using System.Collections.Generic;
using UnityEngine;
using ZALVETIA.Essentials;

public class IntBindingVisibility : Visibility<IBinding<int>> {
	[SerializeField]
	List<int> visibleOn = new List<int>();

	protected override void OnServiceChanged() {
		base.OnServiceChanged();

		// An unbound source skips the list; invert alone decides.
		if(!Source.IsBound) {
			SetVisible(invert);
			return;
		}

		// An empty list always hides.
		SetVisible(visibleOn.Contains(Source.Data));
	}
}
