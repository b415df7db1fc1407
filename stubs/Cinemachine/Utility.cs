// Stand-in for the Cinemachine.Utility namespace: the game imports it but uses nothing from it, so it only has to exist.
namespace Cinemachine.Utility
{
    internal static class NamespaceMarker { }
}
