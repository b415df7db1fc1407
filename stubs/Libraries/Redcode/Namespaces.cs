// Placeholder for Redcode's namespace Redcode.Extensions: a game file imports it but uses nothing from it (its list helpers are the game's own), and a using of a nonexistent namespace does not compile.
namespace Redcode.Extensions
{
    internal static class NamespacePlaceholder { }
}
