// Placeholder for the A* Pathfinding Project's namespace Pathfinding: a game file imports it but uses nothing from it, and a using of a nonexistent namespace does not compile.
namespace Pathfinding
{
    internal static class NamespacePlaceholder { }
}
