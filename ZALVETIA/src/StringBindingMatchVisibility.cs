/// <summary>
/// BindingMatchVisibility closed over string, so it compares two string bindings with ordinal
/// equality.
/// </summary>
public class StringBindingMatchVisibility : BindingMatchVisibility<string> { }
