/*
 * Shows the object when the second binding's item is in the first binding's collection. If either
 * binding is unbound, it passes invert instead.
 */
using ZALVETIA.Essentials;

public abstract class BindingDataInDependencyCollectionBindingVisibility<T> : Visibility<IBinding<DependencyCollection<T>>, IBinding<T>> {
	protected override void OnServiceChanged() {
		base.OnServiceChanged();

		if (Source.IsBound == false || Source2.IsBound == false) {
			SetVisible(invert);
			return;
		}

		SetVisible(Source.Data.Contains(Source2.Data));
	}
}
