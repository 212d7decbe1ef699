/*
 * Removes, in place, every element of a list that matches a predicate, and returns how many were
 * removed.
 */
using System.Collections.Generic;

namespace BrireRen.Talvovio.Utils.Types
{
    internal static class ContainerUtils
    {
        public static int RemoveAll<T>(IList<T> list, System.Predicate<T> predicate) 
        {
            int removedElements = 0;
            // Walking from the end means RemoveAt shifts only elements already checked. For
            // example, removing b from [a, b, b] drops index 2 and then index 1, and returns 2. An
            // empty list returns 0.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (predicate(list[i]))
                {
                    list.RemoveAt(i);
                    removedElements++;
                }
            }
            return removedElements;
        }
    }
}
