/*
 * Base class for repositories of struct data. Unless a subclass overrides them, Get logs a warning
 * with the runtime type name and returns a default struct, and GetCollection does the same and
 * returns a new empty list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Data.Repositories
{
    public class Repository<TData> where TData : struct
    {
        public virtual TData Get(string key)
        {
            Debug.LogWarning($"{GetType()} doesn't have implementation for getting a single piece of data");
            return new TData();
        }

        public virtual List<TData> GetCollection(string key)
        {
            Debug.LogWarning($"{GetType()} doesn't have implementation for getting collection");
            return new List<TData>();
        }
    }
}
