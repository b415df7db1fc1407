/// <summary>
/// A component on a pooled object that PoolManager notifies: OnSpawn right after the object is
/// taken out of its pool (and activated, unless the caller asked otherwise), OnReturn right after it
/// was deactivated on its way back into the pool.
/// </summary>
public interface IPoolable
{
    void OnSpawn();
    void OnReturn();
}
