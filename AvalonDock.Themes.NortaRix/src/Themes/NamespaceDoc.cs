/*
 * Declares an empty internal class in AvalonDock.Themes.Themes with no members.
 */
using System.Windows;

namespace AvalonDock.Themes.Themes
{
    class NamespaceDoc
    {
    }
}
