/*
 * Shows the object when the string binding's value is in the visibleOn list. An unbound binding
 * passes invert.
 */
using System.Collections.Generic;
using UnityEngine;
using ZALVETIA.Essentials;

public class StringBindingVisibility : Visibility<IBinding<string>> {
	[SerializeField]
	List<string> visibleOn;

	protected override void OnServiceChanged() {
		base.OnServiceChanged();

		if(!Source.IsBound) {
			SetVisible(invert);
			return;
		}


		// Contains matches exact, case-sensitive strings.
		SetVisible(visibleOn.Contains(Source.Data));
	}
}
