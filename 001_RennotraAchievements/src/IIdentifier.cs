/*
 * Common string Id shared by records, entities, actions, requests and save records.
 */
namespace Rennotra.Achievements
{
    public interface IIdentifier
    {
        string Id { get; }
    }
}
