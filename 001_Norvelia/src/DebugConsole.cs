using System;
using UnityEngine;

/// <summary>
/// The game's log: each line names who it is for and what part of the game wrote it.
/// </summary>
public class DebugConsole
{
    public enum Person
    {
        All
    }

    public static void Log(string message, Person person = Person.All, string category = null, UnityEngine.Object context = null)
    {
        Debug.Log(Format(message, category));
    }

    public static void Error(string message, Person person = Person.All, string category = null, UnityEngine.Object context = null)
    {
        Debug.LogError(Format(message, category));
    }

    public static void Error(Exception exception, Person person = Person.All, string category = null, UnityEngine.Object context = null)
    {
        Debug.LogError(Format(exception.ToString(), category));
    }

    private static string Format(string message, string category)
    {
        return category == null ? message : "[" + category + "] " + message;
    }
}

/// <summary>
/// The short name the game uses for DebugConsole.
/// </summary>
public class DC : DebugConsole
{
}
