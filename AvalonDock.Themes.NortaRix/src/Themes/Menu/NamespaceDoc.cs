/*
 * Declares an empty internal class in AvalonDock.Themes.Themes.Menu with no members.
 */
using System.Windows;

namespace AvalonDock.Themes.Themes.Menu
{
    class NamespaceDoc
    {
    }
}
