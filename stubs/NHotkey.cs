// Replacement for NHotkey and NHotkey.Wpf (global hot keys), which no package registry serves. The
// program's files only import these namespaces and name HotkeyManager in a using alias; they call no
// member, so no hot key is registered here and none is raised.
namespace NHotkey
{
    // The program imports this namespace but names nothing in it; this type only makes it exist.
    internal static class NamespaceMarker
    {
    }
}

namespace NHotkey.Wpf
{
    public class HotkeyManager
    {
    }
}
