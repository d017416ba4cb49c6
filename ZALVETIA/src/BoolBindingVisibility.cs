/*
 * Visibility follows a bool binding's value, or passes invert while the binding is unbound.
 */
using ZALVETIA.Essentials;

public class BoolBindingVisibility : Visibility<IBinding<bool>> {
	protected override void OnServiceChanged() {
		base.OnServiceChanged();

		if (!Source.IsBound) {
			SetVisible(invert);
			return;
		}

		SetVisible(Source.Data);
	}
}
