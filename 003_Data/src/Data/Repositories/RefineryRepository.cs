/*
 * Overrides Get to return a default RemoteRefineryData without logging the base warning.
 */
namespace Data.Repositories
{
    public class RefineryRepository : Repository<RemoteRefineryData>
    {
        public override RemoteRefineryData Get(string key) => default;
    }
}
