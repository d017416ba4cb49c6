/*
 * Abstract SignalEmitter bases carrying one, two or three typed parameters, readable by index
 * through IParameterizedEmitter so a receiver can fetch values without knowing the concrete
 * emitter type.
 */
using UnityEngine;
using UnityEngine.Timeline;

#region PARAMETER INTERFACES
public interface IParameterizedEmitter
{
    object GetParamValue(int idx);
}

public abstract class ParameterizedEmitter<T, T2, T3> : SignalEmitter, IParameterizedEmitter
{
    protected abstract T Param1 { get; }
    protected abstract T2 Param2 { get; }
    protected abstract T3 Param3 { get; }

    /// <summary>
    /// Indexes 0 to 2 map to Param1 to Param3; any other index returns null.
    /// </summary>
    public object GetParamValue(int idx)
    {
        switch (idx)
        {
            case 0:
                return Param1;
            case 1:
                return Param2;
            case 2:
                return Param3;
        }
        return null;
    }
}

public abstract class ParameterizedEmitter<T, T2> : SignalEmitter, IParameterizedEmitter
{
    protected abstract T Param1 { get; }
    protected abstract T2 Param2 { get; }

    public object GetParamValue(int idx)
    {
        switch (idx)
        {
            case 0:
                return Param1;
            case 1:
                return Param2;
        }
        return null;
    }
}


public abstract class ParameterizedEmitter<T> : SignalEmitter, IParameterizedEmitter
{
    protected abstract T Param1 { get; }

    public object GetParamValue(int idx)
    {
        switch (idx)
        {
            case 0:
                return Param1;
        }
        // An out-of-range index returns default(T), which is null only for reference and nullable
        // types.
        return default(T);
    }
}
#endregion
