// Stand-in for namespaces of the Unity engine (UnityEngine.Networking) and its visual scripting package (Unity.VisualScripting) that src imports but does not use; not the real engine.
namespace UnityEngine.Networking
{
    internal static class NetworkingNamespacePlaceholder
    {
    }
}

namespace Unity.VisualScripting
{
    internal static class VisualScriptingNamespacePlaceholder
    {
    }
}
