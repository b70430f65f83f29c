/*
 * Theme that points AvalonDock at this assembly's BlueTheme.xaml resource dictionary through a
 * relative pack URI.
 */
using System;

namespace AvalonDock.Themes
{
    public class Vs2013BlueTheme : Theme
    {
        public override Uri GetResourceUri()
        {
            return new Uri("/AvalonDock.Themes.NortaRix;component/BlueTheme.xaml", UriKind.Relative);
        }
    }
}
