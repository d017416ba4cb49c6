/// <summary>
/// BindingMatchVisibility closed over int, so it compares two int bindings for equality.
/// </summary>
public class IntBindingMatchVisibility : BindingMatchVisibility<int> { }
