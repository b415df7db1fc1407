// Placeholder for the Shapes library's namespace Shapes: a game file imports it but uses nothing from it, and a using of a nonexistent namespace does not compile.
namespace Shapes
{
    internal static class NamespacePlaceholder { }
}
