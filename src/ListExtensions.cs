using System.Collections.Generic;

public static class ListExtensions
{
    // An index wrapped into the list's range (Level cycles the VIP tracks with it).
    public static int WrapIndex<T>(this List<T> list, int index)
    {
        int count = list.Count;
        return count == 0 ? 0 : ((index % count) + count) % count;
    }
}
