using System.Collections.Generic;

namespace ZALVETIA.BinarySearch
{
    public static class BinarySearchExtensions
    {
        /// <summary>
        /// Expects the predicate to be false for a prefix and then true. Returns the first true
        /// index, or -1 when the list is empty or no element matches.
        /// </summary>
        public static int BinarySearchFirst<T>(this IList<T> list, System.Predicate<T> match)
        {
            int l = 0;
            int r = list.Count - 1;

            if (r < l)
                return -1;

            while (true)
            {
                // The search narrows to [l, r] until one index remains, which is then tested.
                var mid = (r + l) / 2;

                var thisTime = match(list[mid]);

                if (l == r)
                {
                    if (!thisTime)
                        return -1;
                    return mid;
                }

                if (thisTime)
                {
                    // Keeps mid, because it may be the first match.
                    r = mid;
                }
                else
                {
                    l = mid + 1;
                }
            }
        }


        /// <summary>
        /// Predicate that receives the list and an index.
        /// </summary>
        public delegate bool Predicate2<in T, in T2>(T obj, T2 arg);

        /// <param name="numberOfElementsInList">They are used to narrow the search space if e.G. at 30th position in the list null comes, so that start index from 0 - 29 is used. On that way the check of null could be avoided</param>
        public static int BinarySearchFirstIndex<T>(this IList<T> list, Predicate2<IList<T>,int> match, int numberOfElementsInList)
        {
            int l = 0;
            // Only indexes 0 to numberOfElementsInList - 1 are searched; zero or a negative count
            // returns -1.
            int r = numberOfElementsInList - 1;

            if (r < l)
                return -1;

            while (true)
            {
                var mid = (r + l) / 2;

                var thisTime = match(list, mid);

                if (l == r)
                {
                    if (!thisTime)
                        return -1;
                    return mid;
                }

                if (thisTime)
                {
                    r = mid;
                }
                else
                {
                    l = mid + 1;
                }
            }
        }
    }
}
