// Stand-in for UnityEngine.InputSystem.Utilities.ReadOnlyArray<T>: a read-only view of an array.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities
{
    /// <summary>
    /// Read-only view of a whole array; a null array reads as empty (Count 0).
    /// </summary>
    public readonly struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        readonly TValue[] array;

        public ReadOnlyArray(TValue[] array) => this.array = array;

        public int Count => array?.Length ?? 0;

        public TValue this[int index]
            => index >= 0 && index < Count ? array[index] : throw new ArgumentOutOfRangeException(nameof(index));

        public TValue[] ToArray() => array == null ? Array.Empty<TValue>() : (TValue[])array.Clone();

        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(array ?? Array.Empty<TValue>())).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public static implicit operator ReadOnlyArray<TValue>(TValue[] array) => new ReadOnlyArray<TValue>(array);
    }
}
