/*
 * Keeps one static list per closed type T. Add skips an item that is already present, so Add never
 * creates duplicates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LivePooledCollection<T> where T : PoolItem
{
    public static List<T> Collection = new List<T>();
    public static void Add(T item)
    {
        if (!Collection.Contains(item))
            Collection.Add(item);
    }
    public static void Remove(T item)
    {
        Collection.Remove(item);
    }
}
