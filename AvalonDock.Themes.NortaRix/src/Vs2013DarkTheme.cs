/*
 * Theme that points AvalonDock at this assembly's DarkTheme.xaml resource dictionary through a
 * relative pack URI.
 */
using System;

namespace AvalonDock.Themes
{
    public class Vs2013DarkTheme : Theme
    {
        public override Uri GetResourceUri()
        {
            return new Uri("/AvalonDock.Themes.NortaRix;component/DarkTheme.xaml", UriKind.Relative);
        }
    }
}
