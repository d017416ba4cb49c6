/// <summary>
/// Exposes parameter values by integer index, returned as untyped objects.
/// </summary>
public interface IParameterizedEmitter {
    object GetParamValue(int idx);
}
