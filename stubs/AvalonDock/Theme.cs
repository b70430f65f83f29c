// Stand-in for AvalonDock's Theme (AvalonDock is not served): a theme names its resource dictionary.
using System;
using System.Windows;

namespace AvalonDock.Themes
{
    public abstract class Theme : DependencyObject
    {
        public abstract Uri GetResourceUri();
    }
}
