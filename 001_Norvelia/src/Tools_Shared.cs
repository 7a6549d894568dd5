using System;
using UnityEngine;

/// <summary>
/// Helpers shared across the game.
/// </summary>
public static class Tools_Shared
{
    private static MonoBehaviour coroutinePump;

    /// <summary>
    /// A lasting object that runs coroutines for code that has none of its own.
    /// </summary>
    public static MonoBehaviour CoroutinePump
    {
        get
        {
            if (coroutinePump == null)
            {
                var pump = new GameObject("Coroutine Pump");
                UnityEngine.Object.DontDestroyOnLoad(pump);
                coroutinePump = pump.AddComponent<MonoBehaviour>();
            }
            return coroutinePump;
        }
    }

    /// <summary>
    /// Ordinal comparison; two nulls are equal.
    /// </summary>
    public static bool FastEquals(this string a, string b)
    {
        return string.Equals(a, b, StringComparison.Ordinal);
    }

    public static bool FastContains(string text, string value)
    {
        return text != null && text.IndexOf(value, StringComparison.Ordinal) >= 0;
    }

    public static bool ColorEquals(this Color32 a, Color32 b)
    {
        return a.r == b.r && a.g == b.g && a.b == b.b && a.a == b.a;
    }

    /// <summary>
    /// From min up to but not including max, from the given generator, so clients that share a
    /// seed draw the same numbers.
    /// </summary>
    public static int Range(System.Random random, int min, int max)
    {
        return random.Next(min, max);
    }

    /// <summary>
    /// Destroys at the end of the frame while playing, at once in the editor.
    /// </summary>
    public static void Destroy(UnityEngine.Object obj)
    {
        if (Application.isPlaying)
        {
            UnityEngine.Object.Destroy(obj);
        }
        else
        {
            UnityEngine.Object.DestroyImmediate(obj);
        }
    }
}
