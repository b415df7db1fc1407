using System;

namespace Data.Repositories
{
    /// <summary>
    /// The result comes through a callback rather than a return value, so loading may finish after
    /// Get returns.
    /// </summary>
    public interface IRepository<T> where T : IEntity
    {
        /// <summary>
        /// Gets the entity with the given id.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="onLoad">The on load.</param>
        void Get(string id, Action<T> onLoad);
    }
}
