namespace ZALVETIA.Essentials {
  /// <summary>
  /// Visible while the bound collection holds any element (invert flips it); an unbound collection
  /// counts as empty.
  /// </summary>
  public abstract class DependencyListBindingCountVisibility<T> : Visibility<IBinding<DependencyCollection<T>>> {
    protected override void OnServiceChanged() {
      base.OnServiceChanged();
      SetVisible(Source.IsBound && Source.Data != null && Source.Data.Count > 0);
    }
  }
}
