/*
 * Declares an empty internal class in AvalonDock.Themes; it has no members or behavior.
 */
using System.Windows;

namespace AvalonDock.Themes
{
    class NamespaceDoc
    {
    }
}
