// Placeholder for mod.io's namespace ModIO.UI: a game file imports it but uses nothing from it, and a using of a nonexistent namespace does not compile.
namespace ModIO.UI
{
    internal static class NamespacePlaceholder { }
}
