using ZALVETIA.Essentials;

/// <summary>
/// Specializes DefaultValueRootBinding for Minifigure assets and adds no members.
/// </summary>
public class MinifigureDefaultValueRootBinding : DefaultValueRootBinding<Minifigure> { }
