using System.Collections.Generic;

public static class GameExtensions
{
    public static T Last<T>(this List<T> list)
    {
        return list[list.Count - 1];
    }
}
