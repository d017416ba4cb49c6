using System.Collections.Generic;

namespace ZALVETIA.Essentials.Math
{
    /// <summary>
    /// Items with integer weights; TakeRandom picks one with a chance of its weight over the sum of
    /// all weights. Returns default when the list is empty or all weights are 0.
    /// </summary>
    public class ProbabilityList<T>
    {
        private readonly List<T> _items;
        private readonly List<int> _weights;
        private int _totalWeight;

        public ProbabilityList(int capacity)
        {
            _items = new List<T>(capacity);
            _weights = new List<int>(capacity);
        }

        public void Add(T item, int weight)
        {
            _items.Add(item);
            _weights.Add(weight);
            _totalWeight += weight;
        }

        public T TakeRandom()
        {
            if (_totalWeight <= 0)
                return default;

            int pick = RandomGenerator.Range(0, _totalWeight);
            for (int i = 0; i < _items.Count; i++)
            {
                pick -= _weights[i];
                if (pick < 0)
                    return _items[i];
            }
            return default;
        }
    }
}
