/*
 * One counter position: an index into a fixed value array that starts at 0. Callers check
 * HasLastValue before Increment, because Value past the end throws.
 */
namespace TordeRel.DigitalCounter
{
  public class Digit<T>
  {
    private readonly T[] values;
    private int index;

    public bool HasLastValue => (index == values.Length - 1);
    public T Value => values[index];

    public Digit(T[] values)
    {
      this.values = values;
    }

    public void Increment()
    {
      index++;
    }

    public void Reset()
    {
      index = 0;
    }
  }
}
