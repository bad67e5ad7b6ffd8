/*
 * Checks an index against a list: with three items, 0 to 2 pass, while -1 and 3 fail.
 */
using System.Collections.Generic;

namespace Conductor.Util
{
    public static class ListUtil
    {
        public static bool InBounds<T>(IReadOnlyList<T> list, int index)
        {
            return index >= 0 && index < list.Count;
        }
    }
}
