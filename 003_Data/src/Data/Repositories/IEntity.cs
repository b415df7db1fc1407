namespace Data.Repositories
{
    /// <summary>
    /// We use this to enforce the repository generics constraint.
    /// We use this extensively in <see cref="IRepository{T}"/> to make sure we restrict what we can load.
    /// </summary>
    public interface IEntity
    {
        /// <summary> This is the id we use to get the data we want. </summary>
        string Id { get; }
    }

}
