// Placeholder for More Effective Coroutines' namespace MEC: a game file imports it but uses nothing from it, and a using of a nonexistent namespace does not compile.
namespace MEC
{
    internal static class NamespacePlaceholder { }
}
