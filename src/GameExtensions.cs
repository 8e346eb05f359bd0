using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class GameExtensions
{
    public static T Last<T>(this List<T> list)
    {
        return list[list.Count - 1];
    }

    public static Vector2 SetX(this Vector2 v, float x)
    {
        v.x = x;
        return v;
    }

    public static Vector3 SetX(this Vector3 v, float x)
    {
        v.x = x;
        return v;
    }

    /// <summary>
    /// Moves the object under another parent, keeping its local layout.
    /// </summary>
    public static void Reparent(this GameObject go, Transform parent)
    {
        go.transform.SetParent(parent, false);
    }

    /// <summary>
    /// Sets the label to the localised text of a key; text that is no key shows as it is.
    /// </summary>
    public static void SetText(this Text text, string keyOrText)
    {
        text.text = LocalizationManager.Instance.GetLocalizedText(keyOrText, keyOrText);
    }

    public static T GetRandom<T>(this T[] array)
    {
        return array[Random.Range(0, array.Length)];
    }

    public static T GetRandom<T>(this List<T> list)
    {
        return list[Random.Range(0, list.Count)];
    }

    /// <summary>
    /// Puts the list in a random order, each order as likely (Fisher-Yates).
    /// </summary>
    public static void Shuffle<T>(this List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            T item = list[i];
            list[i] = list[j];
            list[j] = item;
        }
    }
}
