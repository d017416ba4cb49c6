/// <summary>
/// BindingMatchVisibility specialized for Minifigure, with no added members.
/// </summary>
public class MinifigureSelectedVisibility : BindingMatchVisibility<Minifigure> { }
