/*
 * Shows the object when two same-typed bindings hold equal data. Only when both are unbound does
 * it pass invert.
 */
using System.Collections.Generic;
using ZALVETIA.Essentials;

public abstract class BindingMatchVisibility<T> : Visibility<IBinding<T>, IBinding<T>> {
	protected override void OnServiceChanged() {
		base.OnServiceChanged();

		if(!Source.IsBound && !Source2.IsBound) {
			SetVisible(invert);
			return;
		}

		SetVisible(EqualityComparer<T>.Default.Equals(Source.Data, Source2.Data));
	}
}
