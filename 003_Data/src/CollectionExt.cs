using System;
using System.Collections.Generic;
using System.Linq;
using Random = UnityEngine.Random;

/// <summary>
/// Helpers for arrays, lists and dictionaries. Random picks use UnityEngine.Random, so
/// Random.InitState makes them repeatable.
/// </summary>
public static class CollectionExt
{
    /// <summary>
    /// True for a null collection or one without elements.
    /// </summary>
    public static bool IsNullOrEmpty<T>(this IEnumerable<T> collection)
    {
        switch (collection)
        {
            case null:
                return true;
            case ICollection<T> sized:
                return sized.Count == 0;
            case IReadOnlyCollection<T> readOnlySized:
                return readOnlySized.Count == 0;
            default:
                return !collection.Any();
        }
    }

    /// <summary>
    /// Adds the item unless the collection already holds it; returns whether it was added.
    /// </summary>
    public static bool AddIfNotContains<T>(this ICollection<T> collection, T item)
    {
        if (collection.Contains(item))
        {
            return false;
        }

        collection.Add(item);
        return true;
    }

    /// <summary>
    /// A uniformly chosen element, or the default value (null for references) when the list is
    /// null or empty. Null entries can be chosen like any other.
    /// </summary>
    public static T GetRandomElement<T>(this IList<T> list)
    {
        return list == null || list.Count == 0 ? default : list[Random.Range(0, list.Count)];
    }

    /// <summary>
    /// Same pick as <see cref="GetRandomElement{T}"/>: a uniformly chosen element, or default for a
    /// null or empty list. A list may hold null entries on purpose, as the chance of picking
    /// nothing.
    /// </summary>
    public static T GetRandomOrDefault<T>(this IList<T> list)
    {
        return GetRandomElement(list);
    }

    /// <summary>
    /// A uniformly chosen element of the sequence, or value when it has no elements (or is null).
    /// </summary>
    public static T GetRandomOrValue<T>(this IEnumerable<T> source, T value = default)
    {
        if (source == null)
        {
            return value;
        }

        IList<T> list = source as IList<T> ?? source.ToList();
        return list.Count == 0 ? value : list[Random.Range(0, list.Count)];
    }

    /// <summary>
    /// The elements that are not null, in order, as a new array. Destroyed engine objects count as
    /// null.
    /// </summary>
    public static T[] WithoutNulls<T>(this IEnumerable<T> source) where T : class
    {
        if (source == null)
        {
            return Array.Empty<T>();
        }

        return source.Where(item => item != null && !(item is UnityEngine.Object engineObject && engineObject == null)).ToArray();
    }

    /// <summary>
    /// Shuffles the list in place (Fisher-Yates): every order is equally likely.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        if (list == null)
        {
            return;
        }

        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
    }

    /// <summary>
    /// Removes the last element; an empty list is left as it is.
    /// </summary>
    public static void RemoveLast<T>(this List<T> list)
    {
        if (list.Count > 0)
        {
            list.RemoveAt(list.Count - 1);
        }
    }

    /// <summary>
    /// Sorts the list in place by the key, smallest first. Equal keys keep their order, so an item
    /// added later runs after earlier items of the same key.
    /// </summary>
    public static void SortBy<T, TKey>(this List<T> list, Func<T, TKey> keySelector)
    {
        T[] sorted = list.OrderBy(keySelector).ToArray();

        list.Clear();
        list.AddRange(sorted);
    }

    /// <summary>
    /// Runs the action on every entry. It walks a copy, so the action may add or remove entries.
    /// </summary>
    public static void ForEach<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, Action<KeyValuePair<TKey, TValue>> action)
    {
        foreach (KeyValuePair<TKey, TValue> pair in dictionary.ToArray())
        {
            action(pair);
        }
    }

    /// <summary>
    /// Runs the action on every element of the array, in order.
    /// </summary>
    public static void ForEach<T>(this T[] array, Action<T> action)
    {
        Array.ForEach(array, action);
    }

    /// <summary>
    /// Runs the action on every element of the set. It walks a copy, so the action may add or
    /// remove elements.
    /// </summary>
    public static void ForEach<T>(this HashSet<T> set, Action<T> action)
    {
        foreach (T item in set.ToArray())
        {
            action(item);
        }
    }

    /// <summary>
    /// True for the pair that FirstOrDefault returns when nothing matched: default key and value.
    /// </summary>
    public static bool IsDefault<TKey, TValue>(this KeyValuePair<TKey, TValue> pair)
    {
        return EqualityComparer<TKey>.Default.Equals(pair.Key, default)
               && EqualityComparer<TValue>.Default.Equals(pair.Value, default);
    }

    /// <summary>
    /// A new list holding the array's elements, created with room for capacity elements.
    /// </summary>
    public static List<T> ToList<T>(this T[] array, int capacity)
    {
        var list = new List<T>(Math.Max(capacity, array.Length));
        list.AddRange(array);
        return list;
    }
}
