// Stand-in for UnityEngine.Pool's ObjectPool (engine pooling): a working stack-based pool.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    /// <summary>
    /// Hands out objects from a stack of released ones and calls createFunc only when that stack is
    /// empty. Release puts an object back, or passes it to actionOnDestroy once maxSize are already
    /// kept. CountAll grows with each creation and shrinks with each release past the cap, and
    /// Clear resets it to zero.
    /// </summary>
    public interface IObjectPool<T> where T : class
    {
        int CountInactive { get; }
        T Get();
        void Release(T element);
        void Clear();
    }

    public class ObjectPool<T> : IObjectPool<T>, IDisposable where T : class
    {
        readonly Stack<T> inactive;
        readonly Func<T> createFunc;
        readonly Action<T> actionOnGet, actionOnRelease, actionOnDestroy;
        readonly bool collectionCheck;
        readonly int maxSize;

        /// <summary>Released elements beyond maxSize are handed to actionOnDestroy instead of kept; collectionCheck refuses an element released twice.</summary>
        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null, Action<T> actionOnDestroy = null,
            bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            if (maxSize <= 0) throw new ArgumentException("Max Size must be greater than 0", nameof(maxSize));
            this.createFunc = createFunc ?? throw new ArgumentNullException(nameof(createFunc));
            this.actionOnGet = actionOnGet;
            this.actionOnRelease = actionOnRelease;
            this.actionOnDestroy = actionOnDestroy;
            this.collectionCheck = collectionCheck;
            this.maxSize = maxSize;
            inactive = new Stack<T>(defaultCapacity);
        }

        public int CountAll { get; private set; }
        public int CountActive => CountAll - CountInactive;
        public int CountInactive => inactive.Count;

        public T Get()
        {
            T element;
            if (inactive.Count == 0)
            {
                element = createFunc();
                CountAll++;
            }
            else element = inactive.Pop();
            actionOnGet?.Invoke(element);
            return element;
        }

        public void Release(T element)
        {
            if (collectionCheck && inactive.Count > 0 && inactive.Contains(element))
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            actionOnRelease?.Invoke(element);
            if (CountInactive < maxSize) inactive.Push(element);
            else
            {
                CountAll--;
                actionOnDestroy?.Invoke(element);
            }
        }

        public void Clear()
        {
            if (actionOnDestroy != null)
                foreach (var element in inactive) actionOnDestroy(element);
            inactive.Clear();
            CountAll = 0;
        }

        public void Dispose() => Clear();
    }
}
