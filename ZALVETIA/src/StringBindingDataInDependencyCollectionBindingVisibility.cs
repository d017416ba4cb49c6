/// <summary>
/// Collection-membership visibility closed over string items and string collections.
/// </summary>
public class StringBindingDataInDependencyCollectionBindingVisibility : BindingDataInDependencyCollectionBindingVisibility<string> {}
