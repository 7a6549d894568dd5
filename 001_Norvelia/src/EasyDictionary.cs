using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Named values of any type, read back with a type and a fallback.
/// </summary>
public class EasyDictionary : Dictionary<string, object>
{
    public EasyDictionary()
    {
    }

    /// <summary>
    /// A copy of the entries of data, which may be null.
    /// </summary>
    public EasyDictionary(IDictionary data)
    {
        if (data == null)
        {
            return;
        }
        foreach (DictionaryEntry entry in data)
        {
            this[entry.Key.ToString()] = entry.Value;
        }
    }

    /// <summary>
    /// The value, or null when there is none.
    /// </summary>
    public object Get(string key)
    {
        return this.TryGetValue(key, out var value) ? value : null;
    }

    /// <summary>
    /// The value when it is a T, else the fallback.
    /// </summary>
    public T Get<T>(string key, T fallback = default(T))
    {
        return this.TryGetValue(key, out var value) && value is T typed ? typed : fallback;
    }

    public bool Has<T>(string key)
    {
        return this.TryGetValue(key, out var value) && value is T;
    }
}
