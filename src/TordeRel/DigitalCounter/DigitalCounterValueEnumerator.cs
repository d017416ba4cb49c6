/*
 * Drives a DigitalCounter directly. The first MoveNext returns true without stepping, so the
 * starting value is yielded. Each later call increments until every digit is at its last value.
 * Current builds a fresh array each time, and Reset is not supported.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace TordeRel.DigitalCounter
{
  public struct DigitalCounterValueEnumerator<T> : IEnumerator<T[]>
  {
    private readonly DigitalCounter<T> counter;
    private bool hasStepped;

    T[] IEnumerator<T[]>.Current => counter.GetValue();
    object IEnumerator.Current => ((IEnumerator<T[]>)this).Current;

    public DigitalCounterValueEnumerator(DigitalCounter<T> counter)
    {
      this.counter = counter;
      hasStepped = false;
    }

    bool IEnumerator.MoveNext()
    {
      if (!hasStepped)
      {
        hasStepped = true;
        return true;
      }

      if (counter.HasLastValue)
      {
        return false;
      }

      counter.Increment();
      return true;
    }

    void IEnumerator.Reset()
    {
      throw new NotSupportedException();
    }

    void IDisposable.Dispose()
    {
    }
  }
}
