// Placeholder for MoreMountains' namespaces MoreMountains.Feedbacks and MoreMountains.Tools: a game file imports them but uses nothing from them, and a using of a nonexistent namespace does not compile.
namespace MoreMountains.Feedbacks
{
    internal static class NamespacePlaceholder { }
}

namespace MoreMountains.Tools
{
    internal static class NamespacePlaceholder { }
}
