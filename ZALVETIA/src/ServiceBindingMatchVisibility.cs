/*
 * Shows the object when the first source itself equals the second binding's data. An unbound
 * second binding passes invert.
 */
using System.Collections.Generic;
using ZALVETIA.Essentials;

public abstract class ServiceBindingMatchVisibility<T> : Visibility<T, IBinding<T>> {
	protected override void OnServiceChanged() {
		base.OnServiceChanged();

		if(!Source2.IsBound) {
			SetVisible(invert);
			return;
		}

		SetVisible(EqualityComparer<T>.Default.Equals(Source, Source2.Data));
	}
}
