// Placeholder for UniTask's namespace Cysharp.Threading.Tasks: a game file imports it but uses nothing from it, and a using of a nonexistent namespace does not compile.
namespace Cysharp.Threading.Tasks
{
    internal static class NamespacePlaceholder { }
}
