// Stand-in for the ClockStone Audio Toolkit's PoolableReference<T>: a reference to a pooled
// component that reads null once the instance is gone.
using UnityEngine;

public class PoolableReference<T> where T : Component
{
    private T _reference;

    public PoolableReference()
    {
    }

    public PoolableReference(T componentOfPoolableObject)
    {
        Set(componentOfPoolableObject);
    }

    public void Set(T componentOfPoolableObject)
    {
        _reference = componentOfPoolableObject;
    }

    public T Get()
    {
        return _reference != null ? _reference : null;
    }
}
