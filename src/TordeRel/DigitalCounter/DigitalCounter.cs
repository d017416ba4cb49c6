/*
 * Steps through every combination of the per-position value arrays like an odometer, with the last
 * position changing fastest. Enumeration starts from the counter's current state and advances this
 * counter itself, yielding a new array at each step.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TordeRel.DigitalCounter
{
  public class DigitalCounter<T> : IEnumerable<T[]>
  {
    private readonly Digit<T>[] digits;

    public bool HasLastValue
    {
      get => digits.All(d => d.HasLastValue);
    }

    public DigitalCounter(T[][] configuration)
    {
      digits = new Digit<T>[configuration.Length];
      for (var i = 0; i < digits.Length; i++)
        digits[i] = new Digit<T>(configuration[i]);
    }

    public T[] GetValue()
    {
      return digits.Select(d => d.Value).ToArray();
    }

    public void Increment()
    {
      // Advances the rightmost digit not at its last value and resets every digit to its right.
      // Example with {{a,b},{x,y}}: from [a,y], digit 1 is at its last value, so digit 0 becomes b
      // and digit 1 resets, giving [b,x].
      for (var i = digits.Length - 1; i >= 0; i--)
      {
        var digit = digits[i];
        if (digit.HasLastValue)
          continue;

        {
          digit.Increment();

          for (var j = digits.Length - 1; j > i; j--)
            digits[j].Reset();

          break;
        }
      }
    }

    IEnumerator<T[]> IEnumerable<T[]>.GetEnumerator()
    {
      return new DigitalCounterValueEnumerator<T>(this);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return new DigitalCounterValueEnumerator<T>(this);
    }
  }
}
